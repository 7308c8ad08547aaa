/*
 * Dialog offering credits for watching a rewarded video. Init fills the title, reward and message
 * from the incentive ad manager, and shows the watch button only when an ad is ready; otherwise it
 * asks for a load and shows the no-video state. Clicking watch hands the source and WatchFinished
 * to ShowAd. A finished video closes the dialog; any other outcome switches to the no-video state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WatchToEarnDialog : DialogView
{
	public const string WATCH_TEXT = "Watch a short video to earn {0} FREE credits!";
	public const string NO_VIDEO_TEXT = "No videos are available right now.\nPlease check back later!";

	public tk2dTextMesh TitleText;
	public tk2dTextMesh MessageText;
	public tk2dTextMesh RewardText;
	public tk2dUIItem WatchButton;
	public tk2dUIItem CloseButton;

	private string Source;
	private bool UserInitiated;

	private IncentAdManager IncentAds
	{
		get { return AdManager.Instance.IncentAdManager; }
	}

	private void Awake()
	{
		WatchButton.OnClick += WatchButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(string source, bool userInitiated)
	{
		Source = source;
		UserInitiated = userInitiated;

		TitleText.text = "WATCH & EARN";
		TitleText.Commit();

		int reward = IncentAds.Config.Reward;
		RewardText.text = Util.CreditFormat(reward, false, false, Util.DecimalFormat.NoDecimals);
		RewardText.Commit();

		if (IncentAds.HasAd)
		{
			MessageText.text = string.Format(WATCH_TEXT, Util.CreditFormat(reward, false, false, Util.DecimalFormat.NoDecimals));
			MessageText.Commit();
			WatchButton.gameObject.SetActive(true);
		}
		else
		{
			// Load is called without a callback, so the dialog stays in the no-video state set
			// next.
			IncentAds.Load();
			ShowNoVideo();
		}

		StatsManager.Instance.LogEvent("watchToEarnDialogView", new Dictionary<string, object>() { { "source", Source }, { "userInitiated", UserInitiated } });
	}

	private void ShowNoVideo()
	{
		MessageText.text = NO_VIDEO_TEXT;
		MessageText.Commit();
		RewardText.gameObject.SetActive(false);
		WatchButton.gameObject.SetActive(false);
	}

	private void WatchButton_OnClick()
	{
		IncentAds.ShowAd(Source, WatchFinished);
	}

	private void WatchFinished(bool watched)
	{
		if (watched)
		{
			Close();
		}
		else
		{
			ShowNoVideo();
		}
	}

	private void CloseButton_OnClick()
	{
		IncentAds.LogEvent("watchToEarnDialogCancel", Source);
		Close();
	}

	public override void Close()
	{
		// Both ways out, a finished video and the cancel button, pass through here, so the
		// handlers added in Awake are removed.
		WatchButton.OnClick -= WatchButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
