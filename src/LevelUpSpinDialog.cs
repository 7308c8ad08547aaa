/*
 * Shows the level reached and the wheel spins it granted. The spin button closes the dialog and
 * then raises OnGotoWheel; the close button only closes it.
 */
using System;
using UnityEngine;

public class LevelUpSpinDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh LevelText;
	public tk2dTextMesh SpinsText;
	public tk2dUIItem SpinButton;
	public tk2dUIItem CloseButton;

	public event Action OnGotoWheel;

	private void Awake()
	{
		SpinButton.OnClick += SpinButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(int level, int spinsGranted)
	{
		TitleText.text = "LEVEL UP!";
		TitleText.Commit();

		LevelText.text = string.Format("LEVEL {0}", level);
		LevelText.Commit();

		// The noun follows the count, so 1 gives "1 spin" and 3 gives "3 spins".
		SpinsText.text = string.Format("You've earned {0} {1} on the wheel!", spinsGranted, spinsGranted == 1 ? "spin" : "spins");
		SpinsText.Commit();
	}

	private void SpinButton_OnClick()
	{
		Close();

		if (OnGotoWheel != null)
		{
			OnGotoWheel();
		}
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		// Both handlers added in Awake are removed here, so a closed dialog no longer reacts to
		// clicks.
		SpinButton.OnClick -= SpinButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
