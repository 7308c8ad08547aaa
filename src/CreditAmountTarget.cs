/*
 * Displays a credit amount in a text mesh, either set instantly or rolled up by a linear HOTween
 * tween. The tween drives the RollupAmount property by name, and its setter reformats the text at
 * each step. TargetAmount holds where the last roll-up was headed, so delta increments stack on
 * it. Each call kills any running sequence first.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;

public class CreditAmountTarget : MonoBehaviour {

    public tk2dTextMesh TextField;
    private double TargetAmount = 0;
    private Sequence TweenSequence;
    public event Action CompleteCallback;

	// Use this for initialization
	void Start () {
	
	}

    /// <summary>
    /// Syncs both the target and the displayed rollup, so a later delta Increment builds on this
    /// value and the next tween starts from it.
    /// </summary>
    public void SetAmount(double creditAmount)
    {
	
        if (this.TweenSequence != null)
        {
            this.TweenSequence.Kill();
        }

        this.TargetAmount = creditAmount;
        this.rollup = creditAmount;
        FormatAmount(creditAmount);

    }

    public void Increment(double creditAmount, bool delta=false, float durationSeconds=1)
    {

        double amount = 0;

        if (this.TweenSequence != null)
        {
            this.TweenSequence.Kill();
        }

        // With delta, the amount is added to the previous target, not to the on-screen value: a
        // target of 500 plus 200 rolls to 700 even if the roll to 500 was cut off at 350.
        if (!delta)
        {
            amount = creditAmount;
        }
        else
        {
            amount = this.TargetAmount + creditAmount;
        }

        this.TargetAmount = amount;

        this.TweenSequence = new Sequence();
        // The tween starts from the current rollup value, and CompleteCallback is raised from the
        // tween's completion handler.
        this.TweenSequence.Append(HOTween.To(this, durationSeconds, new TweenParms().Prop("RollupAmount", new PlugDouble(this.TargetAmount)).Ease(EaseType.Linear).OnComplete(() =>
        {

            if (CompleteCallback != null)
            {
                CompleteCallback();
            }

        })));

        this.TweenSequence.Play();

    }

    void FormatAmount(double creditAmount)
    {
        if (this.TextField != null)
        {
            this.TextField.text = Util.CreditFormat(creditAmount, false, false, Util.DecimalFormat.NoDecimals);
        }
    }

    double rollup;
    public double RollupAmount
    {
        set {
            this.rollup = value;
             FormatAmount(this.rollup);
        }
        get
        {
            return this.rollup;
        }
    }
}
