/*
 * Shows a message dialog with an optional fixed header and OK, cancel and X buttons; Init sets the
 * text and actions and should precede Open, which reads the sound flag Init stores. Awake
 * subscribes the button handlers and Close removes them; every button press ends in Close, which
 * then raises OnClose.
 */
using System;
using UnityEngine;

public class GenericTextDialog : DialogView
{
	public const string HEADER_TEXT = "CONGRATULATIONS!";

	public tk2dTextMesh HeaderText;
	public tk2dTextMesh BodyText;
	public tk2dUIItem OkButton;
	public tk2dUIItem CancelButton;
	public tk2dUIItem CloseButton;
	public AudioClip OpenSound;
	public float Volume = 1f;

	public event Action OnClose;

	private Action OkAction;
	private Action CancelAction;
	private bool PlaySound;

	private void Awake()
	{
		OkButton.OnClick += OkButton_OnClick;
		CancelButton.OnClick += CancelButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(string text, Action okAction, Action cancelAction, bool showHeader, bool playSound, bool showXButton)
	{
		OkAction = okAction;
		CancelAction = cancelAction;
		PlaySound = playSound;

		HeaderText.text = HEADER_TEXT;
		HeaderText.Commit();
		HeaderText.gameObject.SetActive(showHeader);

		BodyText.text = text;
		BodyText.Commit();

		// A null cancel action hides the cancel button, so only OK and the optional X remain.
		CancelButton.gameObject.SetActive(cancelAction != null);
		CloseButton.gameObject.SetActive(showXButton);
	}

	public override void Open()
	{
		base.Open();

		if (PlaySound && OpenSound != null && SlotsAudioManager.Instance != null)
		{
			SlotsAudioManager.Instance.Play(OpenSound, Volume);
		}
	}

	private void OkButton_OnClick()
	{
		if (OkAction != null)
		{
			OkAction();
		}

		Close();
	}

	private void CancelButton_OnClick()
	{
		if (CancelAction != null)
		{
			CancelAction();
		}

		Close();
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		// These undo Awake's subscriptions.
		OkButton.OnClick -= OkButton_OnClick;
		CancelButton.OnClick -= CancelButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;

		base.Close();

		if (OnClose != null)
		{
			// OnClose is cleared before it is invoked, so each subscriber hears one close, even if
			// Close runs again.
			Action onClose = OnClose;
			OnClose = null;
			onClose();
		}
	}
}
