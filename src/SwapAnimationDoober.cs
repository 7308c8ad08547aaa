using Holoville.HOTween;
using UnityEngine;

public class SwapAnimationDoober : MonoBehaviour
{
	public float FlyTime = 1.5f;

	/// <summary>
	/// Fly from where the doober was spawned to worldPos, then go away
	/// </summary>
	public void SetTarget(Vector3 worldPos)
	{
		// Flies from the current position over FlyTime seconds, and the doober is destroyed only
		// when the flight completes.
		HOTween.To(transform, FlyTime, new TweenParms()
			.Prop("position", worldPos)
			.Ease(EaseType.EaseInOutSine)
			.OnComplete(() => Destroy(gameObject)));
	}
}
