/*
 * Shows the player's experience and level on a clipped bar, tweening Exp and a glow alpha with
 * HOTween. StartAnimation fades the glow bars in and tweens Exp toward the new value, capped at
 * the highest level's requirement. Once no Exp tween remains, it fades the glow out and hides the
 * bars. The Exp setter recomputes level, bar fill, glow width and labels on every tween step, so
 * it runs many times per animation.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class LevelUI : MonoBehaviour
{
	public tk2dTextMesh LevelDisplay;
	public tk2dTextMesh NextLevel;
	public tk2dClippedSprite LevelBar;
	public tk2dClippedSprite LevelBrightBar;
	public tk2dSlicedSprite LevelGlowBar;
	public tk2dClippedSprite LevelGlowBar2;
	public GameObject Diamonds;
	public tk2dTextMesh LevelText;
	public bool ShowLevelText;

	/// <summary>
	/// Count of Exp tweens still running; the glow fade-out starts only when this returns to zero.
	/// </summary>
	private int animating;
	/// <summary>
	/// Holds the current fade-out tween so a new animation can kill it before fading in again.
	/// </summary>
	private Tweener existingExpGrow;
	private float barAlpha;
	private double exp;

	public string MaxLevelText { get; set; }

	private void Start()
	{
		SetGlowBarsActive(false);
		BarAlpha = 0f;
	}

	public void ClearAnimations()
	{
		animating = 0;
		BarAlpha = 0f;
	}

	public void StartAnimation(double newExp, float delay)
	{
		// Compared before capping; a value equal to the current Exp leaves nothing to animate.
		if (newExp == Exp)
			return;

		SetGlowBarsActive(true);
		if (existingExpGrow != null)
		{
			HOTween.Kill(existingExpGrow);
			existingExpGrow = null;
		}

		// HOTween finds BarAlpha and Exp by their string names, so those properties must keep
		// these names.
		HOTween.To(this, 0.2f, new TweenParms().Delay(delay + 0.2f).Prop("BarAlpha", 1f, false).OnStart(() =>
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/Diamonds_Collect") as AudioClip, 0.4f, 0f, -1f);
		}));

		Level highestLevel = GameConfig.Instance.HighestLevel();
		if (newExp > highestLevel.RequiredExp)
			newExp = highestLevel.RequiredExp;

		// Rechecked after capping: if Exp is already at the cap, the Exp tween is skipped and the
		// glow only fades out when no other tween is running.
		if (newExp != Exp)
		{
			animating++;
			HOTween.To(this, 1f, new TweenParms().Delay(delay + 0.2f).Prop("Exp", new PlugDouble(newExp)).OnComplete(() =>
			{
				// Assigns the target once more so the bar and labels reflect the final value.
				Exp = newExp;
				animating--;
				if (animating == 0)
				{
					FinalizeExp();
					existingExpGrow = HOTween.To(this, 0.7f, new TweenParms().Prop("BarAlpha", 0f, false).OnComplete(OnGlowFadedOut));
				}
			}));
		}
		else if (animating == 0)
		{
			FinalizeExp();
			existingExpGrow = HOTween.To(this, 0.7f, new TweenParms().Prop("BarAlpha", 0f, false).Delay(delay + 0.2f).OnComplete(OnGlowFadedOut));
		}
	}

	private void OnGlowFadedOut()
	{
		SetGlowBarsActive(false);
		existingExpGrow = null;
	}

	private void SetGlowBarsActive(bool active)
	{
		if (LevelBrightBar != null)
			LevelBrightBar.gameObject.SetActive(active);
		if (LevelGlowBar != null)
			LevelGlowBar.gameObject.SetActive(active);
		if (LevelGlowBar2 != null)
			LevelGlowBar2.gameObject.SetActive(active);
	}

	public float BarAlpha
	{
		get { return barAlpha; }
		set
		{
			barAlpha = value;
			if (LevelGlowBar != null)
				LevelGlowBar.color = new Color(1f, 1f, 1f, value);
			if (LevelBrightBar != null)
				LevelBrightBar.color = new Color(1f, 1f, 1f, value);
			if (LevelGlowBar2 != null)
				LevelGlowBar2.color = new Color(1f, 1f, 1f, value);
		}
	}

	public double Exp
	{
		get { return exp; }
		set
		{
			exp = value;
			LevelWithPercentage level = GameConfig.Instance.CalculateLevelForExp(value);
			Level nextLevel = GameConfig.Instance.Levels.Find(l => l.LevelNum == level.Level.LevelNum + 1);
			float percent = level.Percent;

			LevelBar.ClipRect = new Rect(0f, 0f, percent, 1f);
			if (LevelBrightBar != null)
				LevelBrightBar.ClipRect = new Rect(0f, 0f, percent, 1f);
			if (LevelGlowBar2 != null)
				LevelGlowBar2.ClipRect = new Rect(0f, 0f, percent, 1f);

			// Glow width runs from 20 when empty to 226 when full; a percent of 0.5 gives 20 + 103
			// = 123.
			float glowWidth = 20f + 206f * percent;
			// Keeps the width at 20 if percent comes back negative.
			if (glowWidth < 20f)
				glowWidth = 20f;
			if (LevelGlowBar != null)
				LevelGlowBar.dimensions = new Vector2(glowWidth, 57f);

			FinalizeExp();

			// Falls back to MaxLevelText, or a default, when no level follows the current one.
			string nextLevelText = MaxLevelText ?? "MAX LEVEL!";
			if (nextLevel != null)
				nextLevelText = "Next: " + Util.CreditFormat(nextLevel.RequiredExp, true, true, Util.DecimalFormat.NoDecimals);
			if (NextLevel != null)
			{
				NextLevel.text = nextLevelText;
				NextLevel.Commit();
			}

			if (ShowLevelText)
				LevelText.text = "Level " + level.Level.LevelNum;
			else
				LevelText.text = level.Level.LevelNum.ToString();
		}
	}

	public void FinalizeExp()
	{
		if (LevelDisplay != null)
		{
			// Values above one billion are shown abbreviated.
			bool abbreviate = exp > 1e+09;
			LevelDisplay.text = Util.CreditFormat(exp, false, abbreviate, Util.DecimalFormat.NoDecimals);
			LevelDisplay.Commit();
		}
	}
}
