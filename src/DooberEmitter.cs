using System.Collections;
using UnityEngine;

public class DooberEmitter : MonoBehaviour
{
	public Doober DooberPrefab;
	public GameObject Target;

	/// <summary>
	/// Spawn count doobers, one every interval seconds, spraying out within spawnArea (relative to the emitter) and flying to Target
	/// </summary>
	public void Emit(int count, float interval, Rect spawnArea)
	{
		if (DooberPrefab == null || count <= 0)
		{
			return;
		}

		StartCoroutine(EmitDoobers(count, interval, spawnArea));
	}

	private IEnumerator EmitDoobers(int count, float interval, Rect spawnArea)
	{
		for (int i = 0; i < count; i++)
		{
			Doober doober = Instantiate(DooberPrefab, transform.position, Quaternion.identity) as Doober;
			doober.UseTarget(Target, spawnArea);

			if (interval > 0)
			{
				yield return new WaitForSeconds(interval);
			}
		}
	}
}
