using UnityEngine;

/// <summary>
/// A part of a simple machine (its reels view, a bonus, free spins...): reaches the machine's root for
/// the UI, the sounds and the music.
/// </summary>
public class SimpleMachineFeature : MonoBehaviour
{
	public SimpleMachineRoot Root;

	protected virtual void Awake()
	{
		if (Root == null)
		{
			Root = (SimpleMachineRoot)GetComponentInParent(typeof(SimpleMachineRoot));
		}
		if (Root == null)
		{
			Root = FindObjectOfType<SimpleMachineRoot>();
		}
	}
}
