/*
 * Shows a challenge progress toaster. InitBar takes the player's goal from ChallengeManager and
 * fills the texts, then tweens Progress with HOTween, so each step resizes the bar and rewrites
 * the count.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class ChallengeToasterView : ToasterView
{
	public tk2dSlicedSprite ProgressSprite;
	public tk2dTextMesh ProgressText;

	/// <summary>
	/// Full bar size, captured from ProgressSprite on the first InitBar; while x is zero, the
	/// setter leaves the sprite alone.
	/// </summary>
	private Vector2 barDimensions;
	private double goal;
	private double progress;

	public double Progress
	{
		get { return progress; }
		set
		{
			progress = value;
			// Clamped to 1, so extra progress never overfills the bar; e.g. 30 of 40 fills 0.75 of
			// the width, and a zero goal leaves the bar empty.
			float relProgress = goal != 0 ? (float)Math.Min(1.0, progress / goal) : 0f;
			if (ProgressSprite != null && barDimensions.x > 0)
			{
				ProgressSprite.dimensions = new Vector2(barDimensions.x * relProgress, barDimensions.y);
			}
			if (ProgressText != null)
			{
				ProgressText.text = string.Format("{0:N0} / {1:N0}", Math.Floor(progress), goal);
				ProgressText.Commit();
			}
		}
	}

	/// <summary>
	/// Show the challenge and grow its bar from the previous progress to the current one
	/// </summary>
	public void InitBar(Challenge challenge, double prevProgress, double currentProgress)
	{
		goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, challenge);

		if (TitleText != null)
		{
			TitleText.text = string.Format(challenge.Title, goal);
		}
		if (DescriptionText != null)
		{
			DescriptionText.text = challenge.Target;
		}

		if (ProgressSprite != null && barDimensions.x == 0)
		{
			barDimensions = ProgressSprite.dimensions;
		}

		Progress = prevProgress;
		// HOTween finds "Progress" by name, so renaming the property stops the tween.
		HOTween.To(this, 1f, new TweenParms().Delay(0.5f).Prop("Progress", new PlugDouble(currentProgress)));
	}
}
