using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A transition of a simple machine (into the machine, a bonus or free spins): shows its content and
/// plays its sound for Duration seconds, then hides it and calls OnComplete.
/// </summary>
public class SimpleTransition : MonoBehaviour
{
	public GameObject Content;
	public string SoundName;
	public float Duration = 1f;

	public Action OnComplete { get; set; }

	public void Trigger()
	{
		gameObject.SetActive(true);
		StartCoroutine(Play());
	}

	private IEnumerator Play()
	{
		if (Content != null)
		{
			Content.SetActive(true);
		}

		if (!string.IsNullOrEmpty(SoundName))
		{
			SimpleMachineRoot root = FindObjectOfType<SimpleMachineRoot>();
			SlotsAudioManager.Instance.PlaySound(SoundName, root != null ? root.MachineName : string.Empty);
		}

		if (Duration > 0)
		{
			yield return new WaitForSeconds(Duration);
		}

		if (Content != null)
		{
			Content.SetActive(false);
		}

		Action complete = OnComplete;
		OnComplete = null;
		if (complete != null)
		{
			complete();
		}
	}
}
