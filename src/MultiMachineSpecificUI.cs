/*
 * Machine UI variant for multi-machine play that reports its type as "Classic". Init wires the
 * max-bet and lobby buttons to UI handlers and finds the spin button's text children.
 * SetSpinButtonState hides those children, then picks a button image and sets the screen-sleep
 * behaviour. The bet text shows the per-machine bet times NumberOfMachines, and UpdateWin counts
 * the win display upward with a speed-based tween.
 */
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class MultiMachineSpecificUI : BaseMachineSpecificUI
{
    public MultiStateImageButton SpinImageButton;
    public tk2dUIItem BetMaxButton;
    public tk2dUIItem InfoButton;
    public tk2dUIItem LobbyButton;
    /// <summary>
    /// UpdateBetText multiplies the per-machine bet by this value before displaying it.
    /// </summary>
    public int NumberOfMachines = 1;

    public override void Init()
    {
        base.Init();
        BetMaxButton.OnUp += UI.UIMaxBet;
        LobbyButton.OnUp += UI.GotoLobby;
        // Init must run before SetSpinButtonState, which uses these three objects without null
        // checks.
        SpinTextObject = SpinImageButton.transform.Find("SpinText").gameObject;
        AutoSpinTextObject = SpinImageButton.transform.Find("AutoSpinText").gameObject;
        FreeSpinButtonText = SpinImageButton.transform.Find("FreeSpinText").GetComponent<tk2dTextMesh>();
    }
    
    public override string GetType()
    {
        return "Classic";
    }
    
    public override void UpdateBetText(double bet)
    {
        string betString = Util.CreditFormat(bet * NumberOfMachines, false, false, Util.DecimalFormat.NoDecimals);
        BetDisplay.text = betString;
        BetDisplay.Commit();
    }

    #region Inherited Events
    public override void SetSpinButtonState(string state, string freeSpinText = "")
    {
        // Every state hides all three text objects; none of them is shown again here.
        AutoSpinTextObject.SetActive(false);
        FreeSpinButtonText.gameObject.SetActive(false);
        SpinTextObject.SetActive(false);

        switch (state)
        {
        case SPIN_BUTTON_STATE_DEFAULT:          
            StartReenableSleep();            
            SpinImageButton.SetState(0);
            break;
        // Free spins and auto spins keep the screen from sleeping; the default state calls
        // StartReenableSleep, and the free-spin state cancels it.
        case SPIN_BUTTON_STATE_FREESPIN:
            CancelReenableSleep();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            SpinImageButton.SetState(2);
            break;
        case SPIN_BUTTON_STATE_AUTOSPIN:
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            SpinImageButton.SetState(1);
            break;
        }
    }

    public override void UpdateWin(double value, bool delta = false, bool instant = false)
    {
        if (WinTween != null)
        {
            // Killing a running count-up lets the new update start from whatever value Win
            // currently shows.
            WinTween.Kill();
        }
        double trueWin = 0;
        
        if (delta == false)
        {
            trueWin = value;
        }
        else
        {
            trueWin = Win + value;
        }
        
        double betAmount = UserManager.Instance.User.BetAmount;
        
        // With a speed-based tween, betAmount acts as units per second. Big wins are capped so the
        // roll from 0 lasts about 1.5 s; e.g. a win of 600 on a bet of 100 rolls at 400 per
        // second. Smaller wins roll at one bet per second, so a win of 120 takes 1.2 s.
        double ratio = trueWin / betAmount;
        
        if (ratio > 1.5)
        {
            betAmount = trueWin / 1.5;   
        }
        
        // Decreases and instant updates set Win directly, without animation.
        if (trueWin < Win || instant)
        {
            Win = trueWin ;
        }
        else
        {
            WinTween = new Sequence();
            WinTween.Append(
                HOTween.To( this, 
                            (float)betAmount, 
                            new TweenParms().Prop("Win", new PlugDouble(trueWin), false).SpeedBased())
                );
            WinTween.Play();
        }
    }

    public override void UpdateBetButton(bool canIncrease, bool canDecrease)
    {
    }
    #endregion

    #region CallBacked Events
    public override void UpdateCreditText(double credits)
    {
        CreditDisplay.text = Util.CreditFormat(credits, false, false, Util.DecimalFormat.NoDecimals);
    }
    
    public override void UpdateWinText(double win)
    {
        WinDisplay.text = Util.CreditFormat(win, false, false, Util.DecimalFormat.NoDecimals);
        WinDisplay.Commit();
    }
    #endregion
}
