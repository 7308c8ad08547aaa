/*
 * At construction, decides whether the last spin's win is large enough for a celebration and which
 * animation tier to use. Process then spawns that animation, counts the credits up inside it and
 * waits out its duration. The base skip rules never apply because Skip is replaced by a counter:
 * the first attempt jumps the credit display to the final amount, and the second completes the
 * operation and ends the wait. Completing or skipping destroys the spawned animation.
 */
using UnityEngine;
using System;
using System.Collections;
using Engine;

public class ShowBigWinOperation : MachineViewOperation
{
    public ShowBigWinOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
        SkipBlock = true;

        if (View.Machine.Config != null && View.LastSpinResult.Spin != null)
        {
            double win = View.LastSpinResult.Spin.GetCreditsAwarded();
            double bet = View.LastSpinResult.Spin.BetAmount;

            if (bet > 0)
            {
                // For example, 500 credits won on a bet of 25 gives a ratio of 20; a zero bet
                // leaves the ratio at 0.
                WinRatio = win / bet;
            }
            
            if (WinRatio >= View.Machine.Config.BigWinThreshold)
            {	
                ShouldShow = true;
                // Tiers are tested from highest to lowest, and a tier without a prefab falls
                // through to the next one down. If no tier has a prefab, ShouldShow stays true but
                // no animation is chosen, and Process ends at once.
                if (WinRatio >= View.Machine.Config.UltraWinThreshold && View.Root.UltraWinAnimation.Prefab != null)
                {
                    AnimationToUse = View.Root.UltraWinAnimation;
                }
                else if (WinRatio >= View.Machine.Config.MegaWinThreshold && View.Root.MegaWinAnimation.Prefab != null)
                {
                    AnimationToUse = View.Root.MegaWinAnimation;
                }
                else if (WinRatio >= View.Machine.Config.BigWinThreshold && View.Root.BigWinAnimation.Prefab != null)
                {
                    AnimationToUse = View.Root.BigWinAnimation;
                }
            }

            if (AnimationToUse != null)
            {
                AnimationDuration = AnimationToUse.Duration;
            }
        }
    }
    
    public bool ShouldShow { get; private set; }
    private double WinRatio { get; set; }
    private GameObject AnimationInstance { get; set; }
    private int SkipAttempts { get; set; }
    
    //Variables added for Mega and Ultra win support;
    public float AnimationDuration { get; private set; }
    private SimpleMachineRoot.WinAnimation AnimationToUse;

    protected override IEnumerator Process()
    {
        if (!ShouldShow)
        {
            Complete();
            yield break;
        }
        
        if (AnimationToUse != null)
        {
            AnimationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);
            // some machines may define the targe inside the prefabs
            CreditAmountTarget creditTarget = AnimationInstance.GetComponentInChildren<CreditAmountTarget>();
            if (creditTarget != null)
            {
                // The count-up runs over 60% of the animation length, for example 1.5 s of a 2.5 s
                // animation, which leaves the rest for showing the final amount.
                creditTarget.Increment(View.LastSpinResult.Spin.GetCreditsAwarded(), false, AnimationToUse.Duration * 0.6f);
            }

            if (AnimationToUse.Duration > 0)
            {
                DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(AnimationToUse.Duration);
                // The wait uses wall-clock time and also stops once Skip has been called twice.
                while (DateTime.Now < endTime && SkipAttempts < 2)
                {
                    yield return null;
                }
            }
        }
    }
    
    public override bool Skip()
    {
        SkipAttempts++;

        if (SkipAttempts == 1 && AnimationInstance != null)
        {
            CreditAmountTarget credit = AnimationInstance.GetComponent<CreditAmountTarget>();
            if (credit == null)
			{	credit = AnimationInstance.GetComponentInChildren<CreditAmountTarget>();
			}
			if (credit != null)
            {
                credit.SetAmount(View.LastSpinResult.Spin.GetCreditsAwarded());
            }
        }

        if (SkipAttempts >= 2)
        {
            Complete();
            return true;
        }

        return false;
    }

    protected override void OnSkippedOrCompleted()
    {
        if (AnimationInstance != null)
        {
            UnityEngine.Object.Destroy(AnimationInstance);
            AnimationInstance = null;
        }
    }
}
