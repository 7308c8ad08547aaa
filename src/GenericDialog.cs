/*
 * Two-button message dialog: OK runs an optional callback and, by default, closes; the X button
 * closes without running the callback.
 */
using System;
using UnityEngine;

public class GenericDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh BodyText;
	public tk2dUIItem OkButton;
	public tk2dUIItem CloseButton;

	private Action OnAction;
	private bool CloseOnAction = true;

	private void Awake()
	{
		OkButton.OnClick += OkButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(string title, string text, Action onAction, bool showXButton, bool closeOnAction)
	{
		OnAction = onAction;
		// With closeOnAction false, the dialog stays open after OK until the X button or other
		// code closes it.
		CloseOnAction = closeOnAction;

		TitleText.text = title;
		TitleText.Commit();
		BodyText.text = text;
		BodyText.Commit();

		CloseButton.gameObject.SetActive(showXButton);
	}

	private void OkButton_OnClick()
	{
		if (OnAction != null)
		{
			OnAction();
		}

		if (CloseOnAction)
		{
			Close();
		}
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		// Unhooks the Awake handlers before closing.
		OkButton.OnClick -= OkButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
