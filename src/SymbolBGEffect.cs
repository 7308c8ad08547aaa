using System.Collections;
using UnityEngine;

public class SymbolBGEffect : MonoBehaviour
{
	public tk2dSpriteAnimator Animator;

	/// <summary>Seconds the effect shows for each unit of amount (one reel shift step)</summary>
	public float SecondsPerAmount = 1f;

	public float Amount { get; private set; }
	public bool Positive { get; private set; }
	public string Animation { get; private set; }

	private Coroutine display;

	/// <summary>
	/// After delay, show the effect playing animation for amount steps, in the positive or negative direction
	/// </summary>
	public void Display(float amount, bool positive, string animation, float delay)
	{
		CancelAnimation();

		Amount = amount;
		Positive = positive;
		Animation = animation;

		gameObject.SetActive(true);
		display = StartCoroutine(DisplayAnimation(delay));
	}

	public void CancelAnimation()
	{
		if (display != null)
		{
			StopCoroutine(display);
			display = null;
		}

		Hide();
	}

	private IEnumerator DisplayAnimation(float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		if (Animator != null && !string.IsNullOrEmpty(Animation))
		{
			Animator.Play(Animation);
		}

		yield return new WaitForSeconds(Amount * SecondsPerAmount);

		display = null;
		Hide();
	}

	private void Hide()
	{
		if (Animator != null)
		{
			Animator.Stop();
		}

		gameObject.SetActive(false);
	}
}
