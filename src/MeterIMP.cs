/*
 * Shows a progress meter as a row of objects, one per resource unit the user holds. Initialize
 * turns on as many objects as the stored count. Each increment turns on the next one. Reset turns
 * them all off. On completion the goal object pulses in scale until CompletionAnimationTime has
 * passed.
 */
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

public class MeterIMP : InMachineProgressMeter
{
	public GameObject Goal;
	public GameObject[] meterObjects;
	protected int m_count;

	public override void Initialize(string machineName)
	{
		base.Initialize(machineName);

		m_count = (int)UserManager.Instance.User.GetResource(NamespacedResource).Count;

		Debug.Log(m_count);
		// The stored count must not exceed meterObjects.Length, or indexing throws.
		for(var i = 0; i < m_count; i++)
		{
			meterObjects[i].SetActive(true);
		}
	}

	public override void IncrementIndicator()
	{
		// The object at the current count is the first inactive one, so it is turned on before the
		// count rises.
		meterObjects[m_count].SetActive(true);
		m_count++;
	}

	public override void Complete()
	{
		StartCoroutine(CompletionAnimation());
	}

	protected virtual IEnumerator CompletionAnimation()
	{
		// Loops(-1) repeats forever, and Yoyo makes the goal swing between its scale and 1.2.
		Tweener loop = HOTween.To(Goal.transform, 1f, new TweenParms()
			.Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f))
			.Loops(-1));
		loop.loopType = LoopType.Yoyo;

		yield return new WaitForSeconds(CompletionAnimationTime);

		// Ends the endless loop by killing every tween on the goal's transform.
		HOTween.Kill(Goal.transform);

		yield return null;
	}

	public override void Reset()
	{
		foreach( var go in meterObjects)
		{
			go.SetActive(false);
		}
		m_count = 0;
	}


}
