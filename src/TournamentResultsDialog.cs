using System;
using UnityEngine;

/// <summary>
/// Tells the player where he finished in a tournament and what it paid him (the prize is paid before).
/// </summary>
public class TournamentResultsDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh PlaceText;
	public tk2dTextMesh RewardText;
	public tk2dUIItem OkButton;

	private void Awake()
	{
		OkButton.OnClick += OkButton_OnClick;
	}

	/// <summary>place is 0-based.</summary>
	public void Init(int place, double reward)
	{
		string[] results = TournamentWindow.ResultStrings;
		TitleText.text = place >= 0 ? results[Math.Min(place, results.Length - 1)] : string.Empty;
		TitleText.Commit();

		PlaceText.text = place >= 0 ? "You finished " + (place + 1).Ordinal() + "!" : string.Empty;
		PlaceText.Commit();

		RewardText.text = reward > 0 ? "You won " + Util.CreditFormat(reward, false, false, Util.DecimalFormat.NoDecimals) + " credits!" : string.Empty;
		RewardText.Commit();
	}

	private void OkButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		OkButton.OnClick -= OkButton_OnClick;
		base.Close();
	}
}
