using System;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// One rung of the tournament ladder: a player's place, name, picture, VIP tier and score.
/// </summary>
public class TournamentPlayerCard : TournamentCardBase
{
	private const float ScoreRollTime = 0.5f;

	public tk2dTextMesh RankText;
	public tk2dTextMesh ScoreText;
	public tk2dSprite VIPIcon;
	public GameObject LocalPlayerHighlight;

	private Tweener scoreTween;
	private float shownScore;

	public bool Animating { get; private set; }

	public int Rank { get; private set; }
	public int Score { get; private set; }

	/// <summary>The score on the card; rolled by UpdateInfo.</summary>
	public float ShownScore
	{
		get
		{
			return shownScore;
		}
		set
		{
			shownScore = value;
			SetText(ScoreText, FormatScore(Math.Round(value)));
		}
	}

	/// <summary>Shows the player at once. rank is 0-based; a player who has not won yet has no place.</summary>
	public void SetInfo(TournamentPlayer player, int rank, int vipTier, int score, bool isLocal, bool hasWon)
	{
		if (scoreTween != null)
		{
			scoreTween.Kill();
			scoreTween = null;
		}
		Animating = false;
		ShowIdentity(player, rank, vipTier, isLocal, hasWon);
		Score = score;
		ShownScore = score;
	}

	/// <summary>Shows the player after delay seconds and rolls the score up to the new one.</summary>
	public void UpdateInfo(TournamentPlayer player, int rank, int vipTier, int score, bool isLocal, bool hasWon, float delay)
	{
		if (scoreTween != null)
		{
			scoreTween.Kill();
		}
		Animating = true;
		Score = score;
		scoreTween = HOTween.To(this, ScoreRollTime, new TweenParms()
			.Prop("ShownScore", (float)score)
			.Delay(Math.Max(0f, delay))
			.OnStart(() => ShowIdentity(player, rank, vipTier, isLocal, hasWon))
			.OnComplete(() =>
			{
				scoreTween = null;
				ShownScore = score;
				Animating = false;
			}));
	}

	private void ShowIdentity(TournamentPlayer player, int rank, int vipTier, bool isLocal, bool hasWon)
	{
		Rank = rank;
		ShowPlayer(player, isLocal);
		SetText(RankText, hasWon && rank >= 0 ? (rank + 1).Ordinal() : "--");

		if (LocalPlayerHighlight != null)
		{
			LocalPlayerHighlight.SetActive(isLocal);
		}

		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (VIPIcon != null && vipConfig != null && vipConfig.Tiers != null && vipTier >= 0 && vipTier < vipConfig.Tiers.Length)
		{
			VIPIcon.SetSprite(vipConfig.Tiers[vipTier].Name);
		}
	}

	void OnDestroy()
	{
		if (scoreTween != null)
		{
			scoreTween.Kill();
			scoreTween = null;
		}
	}
}
