/*
 * ShowWinsOperation plays a win sound matching the last spin's win ratio and pushes the win and
 * credit totals to the current machine UI. HideWinsOperation clears the shown win, either at once
 * or after a one-second delay.
 */
using System.Collections;
using UnityEngine;
using Engine;

public class ShowWinsOperation : MachineViewOperation
{
    public ShowWinsOperation(SimpleMachineView view) : base(view)
    {
        Skippable = true;
    }

    protected override IEnumerator Process()
    {
        UILogic UI = View.Root.UI;

        double creditSum = View.LastSpinResult.Spin.GetCreditsAwarded();
        double betAmount = View.LastSpinResult.Spin.BetAmount;
        double winRatio = 0.0;
        if (betAmount > 0.0)
        {
            winRatio = creditSum / betAmount;
        }

        PlayWinSound(winRatio);

        UI.CurrentSlotMachineUI.UpdateWin(creditSum, !View.LastSpinResult.IsPrimaryMachine, false);
        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, true);

        yield break;
    }

    protected override void OnSkippedOrCompleted()
    {
        // A skip can only happen before Process runs, because Process finishes inside a single
        // step of Execute. Execute then exits at once, so this is the only place a skipped win
        // reaches the UI.
        if (WasSkipped)
        {
            View.Root.UI.CurrentSlotMachineUI.UpdateWin(View.LastSpinResult.Spin.GetCreditsAwarded(), !View.LastSpinResult.IsPrimaryMachine, true);
        }
    }

    private void PlayWinSound(double winRatio)
    {
        if (winRatio == 0)
            return;

        if (View.Machine.Config == null || View.Machine.Config.WinSounds == null)
            return;

        foreach (WinSound winner in View.Machine.Config.WinSounds)
        {
            // The first matching band wins, with its minimum included and its maximum excluded;
            // for example, a ratio of 5 falls in a 5–10 band, not a 0–5 band.
            if (winRatio >= winner.MinWin && winRatio < winner.MaxWin)
            {
                View.Root.Sound.Play(winner.SoundName, true, false);
                break;
            }
        }
    }
}

public class HideWinsOperation : MachineViewOperation
{
    //Added to avoid clearing the win after betting when the UI sets the win displayed from the result value
    //Delayed clear is not used for this.
    public bool Delayed { get; set; }

    public HideWinsOperation(SimpleMachineView view) : base(view)
    {
        Skippable = true;
    }

    protected override void OnSkippedOrCompleted()
    {
        UILogic UI = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (UI == null)
        {
            Debug.LogError("Failed to find UI");
            return;
        }
        
        if (!Delayed)
        {
            UI.CurrentSlotMachineUI.UpdateWin(0d, false, true);
        }
        else
        {
            // The delayed clear runs on a separate runner coroutine, so this operation is already
            // complete while the wait goes on.
            UnityRunner.Instance.StartCoroutine(DelayedClear(UI.CurrentSlotMachineUI));
        }
    }

    private IEnumerator DelayedClear(BaseMachineSpecificUI machineUI)
    {
        double previousAmount = machineUI.Win;
        yield return new WaitForSeconds(1.0f);

        // If the displayed win changed during that second, for example because a new win was
        // shown, it is left in place.
        if (machineUI.Win == previousAmount)
            machineUI.UpdateWin(0d, false, true);
    }
}
