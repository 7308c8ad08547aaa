/*
 * A flying token driven by one HOTween sequence: an optional spray tween, an optional flight to
 * the target, then Die, which raises OnDie and destroys the object.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class Doober : MonoBehaviour
{
	public float SprayTime = 0.3f;
	public float FlyTime = 0.7f;

	public event Action OnDie;

	private Sequence flight;

	/// <summary>
	/// Spray out to a random point of area (relative to the doober), fly to the target, then die
	/// </summary>
	public void UseTarget(GameObject target, Rect area)
	{
		flight = new Sequence();

		if (area.width != 0 || area.height != 0)
		{
			Vector3 sprayPosition = transform.position + new Vector3(UnityEngine.Random.Range(area.xMin, area.xMax), UnityEngine.Random.Range(area.yMin, area.yMax), 0);
			flight.Append(HOTween.To(transform, SprayTime, new TweenParms().Prop("position", sprayPosition).Ease(EaseType.EaseOutQuad)));
		}

		if (target != null)
		{
			// Aims at the target's position when the sequence is built, so a target that moves
			// later is not followed.
			flight.Append(HOTween.To(transform, FlyTime, new TweenParms().Prop("position", target.transform.position).Ease(EaseType.EaseInQuad)));
		}

		flight.AppendCallback(Die);
		flight.Play();
	}

	private void Die()
	{
		flight = null;

		if (OnDie != null)
		{
			OnDie();
		}

		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		// Kills a sequence still running when the object is destroyed early; Die clears the field
		// first, so this step is skipped after a normal finish.
		if (flight != null)
		{
			flight.Kill();
			flight = null;
		}
	}
}
