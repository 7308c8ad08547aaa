/*
 * Shows a game event's image, title and subtitle in the event's font colour, with a countdown to
 * the event's end that Open refreshes once a second. Both buttons only close the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameEventDialog : DialogView
{
	public tk2dSprite EventImage;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh TimeLeftText;
	public tk2dUIItem OkButton;
	public tk2dUIItem CloseButton;

	private GameEvent Event;

	private void Awake()
	{
		OkButton.OnClick += CloseButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(GameEvent ev, Texture2D image)
	{
		Event = ev;

		if (image != null)
		{
			// Wraps the texture in a one-sprite collection pivoted at its centre so the tk2d
			// sprite can show it. Without an image, the sprite keeps its current look.
			var sid = tk2dSpriteCollectionData.CreateFromTexture(image, tk2dSpriteCollectionSize.Default(), new string[] { "Image" },
				new Rect[] { new Rect(0, 0, image.width, image.height) },
				new Vector2[] { new Vector2(image.width / 2f, image.height / 2f) });
			EventImage.SetSprite(sid, "Image");
		}

		TitleText.text = ev.StartNotifTitle;
		TitleText.color = ev.FontColor;
		TitleText.Commit();

		DescriptionText.text = ev.StartNotifSubtitle;
		DescriptionText.color = ev.FontColor;
		DescriptionText.Commit();

		UpdateTimeLeft();

		StatsManager.Instance.LogEvent("gameEventDialogView", new Dictionary<string, object>() { { "event", ev.Key } });
	}

	public override void Open()
	{
		base.Open();
		StartCoroutine(UpdateTimer());
	}

	private IEnumerator UpdateTimer()
	{
		while (true)
		{
			UpdateTimeLeft();
			yield return new WaitForSeconds(1.0f);
		}
	}

	private void UpdateTimeLeft()
	{
		// No event, or an event with no end date, leaves the countdown blank.
		if (Event == null || !Event.EndTime.HasValue)
		{
			TimeLeftText.text = string.Empty;
			TimeLeftText.Commit();
			return;
		}

		TimeSpan left = Event.EndTime.Value - DateTime.Now;
		if (left < TimeSpan.Zero)
		{
			left = TimeSpan.Zero;
		}

		// With 1 day 3 hours left this gives "Ends in 1d 3h"; with 2 hours 5 minutes 9 seconds it
		// gives "Ends in 02:05:09". An end time already past is clamped to zero and shows
		// 00:00:00.
		if (left.TotalDays >= 1)
		{
			TimeLeftText.text = string.Format("Ends in {0}d {1}h", (int)left.TotalDays, left.Hours);
		}
		else
		{
			TimeLeftText.text = string.Format("Ends in {0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
		}
		TimeLeftText.Commit();
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		// Removes the handlers added in Awake before closing.
		OkButton.OnClick -= CloseButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
