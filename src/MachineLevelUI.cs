/*
 * Shows a number in ExpText and can tween it to a new value. Setting Exp redraws the text, so
 * StartAnimation's HOTween tween of the Exp property counts the label up frame by frame.
 */
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class MachineLevelUI : MonoBehaviour
{
	public tk2dTextMesh ExpText;

	private double exp;
	private Tweener expGrow;

	public int Rarity { get; set; }

	public double Exp
	{
		get { return exp; }
		set
		{
			exp = value;
			if (ExpText != null)
			{
				ExpText.text = Util.CreditFormat(exp, false, exp > 1e+09, Util.DecimalFormat.NoDecimals);
				ExpText.Commit();
			}
		}
	}

	public void StartAnimation(double newExp, float delay)
	{
		if (expGrow != null)
		{
			// A running tween is killed first, so two tweens never drive Exp at once.
			HOTween.Kill(expGrow);
			expGrow = null;
		}

		if (newExp == Exp)
		{
			return;
		}

		// OnComplete sets the exact target and clears the handle, so the next call finds no tween
		// to kill.
		expGrow = HOTween.To(this, 1f, new TweenParms().Delay(delay).Prop("Exp", new PlugDouble(newExp)).OnComplete(() =>
		{
			Exp = newExp;
			expGrow = null;
		}));
	}
}
