/*
 * Hides the collect button, waits SpinTime seconds (a single frame when instant), then shows the
 * button and runs the completion callback on its first click; without a button the callback runs
 * right after the wait.
 */
using System;
using System.Collections;
using UnityEngine;

public class DoubleWheelPurchaseSweetener : MonoBehaviour
{
	public tk2dUIItem CollectButton;
	public float SpinTime = 4f;

	private Action onComplete;

	/// <summary>
	/// Play the wheels (skipped when instant), then let the player collect; onComplete is called on collect
	/// </summary>
	public void Init(Action onComplete, bool instant)
	{
		this.onComplete = onComplete;

		if (CollectButton != null)
		{
			CollectButton.gameObject.SetActive(false);
		}

		StartCoroutine(Play(instant));
	}

	private IEnumerator Play(bool instant)
	{
		if (instant)
		{
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(SpinTime);
		}

		if (CollectButton != null)
		{
			CollectButton.gameObject.SetActive(true);
			CollectButton.OnClick += CollectButton_OnClick;
		}
		else
		{
			Complete();
		}
	}

	private void CollectButton_OnClick()
	{
		CollectButton.OnClick -= CollectButton_OnClick;
		Complete();
	}

	private void Complete()
	{
		if (onComplete != null)
		{
			// Clearing the field before the call makes the callback run once only.
			Action callback = onComplete;
			onComplete = null;
			callback();
		}
	}
}
