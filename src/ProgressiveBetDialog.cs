/*
 * Lets the player pick a bet for a progressive jackpot machine. Init stores the bet amounts and
 * fills the button labels, and Start then gives each button a handler carrying its amount. Init
 * must run before Start, or handler creation reads a null array. Choosing a bet raises
 * OnBetSelected and closes, while FixedUpdate keeps the three jackpot labels current.
 */
using System;
using UnityEngine;
using Engine;
using TranslationTools;

public class ProgressiveBetDialog : DialogView
{
    public tk2dUIItem[] BetButtons;
    public tk2dTextMesh Description;
    public tk2dTextMesh MiniJackpot;
    public tk2dTextMesh MajorJackpot;
    public tk2dTextMesh GrandJackpot;

    public event Action<double> OnBetSelected;

    protected double[] BetAmounts;
    protected ProgressiveBetButtonLogic[] BetButtonHandlers;
    protected string MachineName;

    private void Start() 
    {
        BetButtonHandlers = new ProgressiveBetButtonLogic[BetButtons.Length];
        for (int i = 0; i < BetButtons.Length; ++i)
        {
            tk2dUIItem item = BetButtons[i];

            // BetAmounts needs at least as many entries as BetButtons; buttons hidden for a
            // non-positive amount still get a handler.
            BetButtonHandlers[i] = new ProgressiveBetButtonLogic(this, BetAmounts[i]);
            item.OnClick += BetButtonHandlers[i].OnClick;
        }
    }

    public void NotifyBetSelected(double betAmount)
    {
        if (OnBetSelected != null)
        {
            OnBetSelected(betAmount);
        }

        Close();
    }

    public void Init(string machineName, double[] betAmounts, double qualifyingBet, Action<double> onBetSelected)
    {
        // Added with +=, so calling Init again subscribes the callback a second time.
        OnBetSelected += onBetSelected;
        BetAmounts = betAmounts;
        MachineName = machineName;

        for (int i = 0; i < BetButtons.Length; ++i)
        {
            tk2dUIItem item = BetButtons[i];

            // A zero or negative amount hides its button, e.g. {100, 0, 500} shows only the first
            // and third buttons.
            if (betAmounts[i] <= 0)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
                item.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0:n0}", betAmounts[i]);
            }
        }

        Description.text = "Bet " + string.Format("{0:n0}", qualifyingBet) + " or more to qualify for the jackpot!";
    }

    private void FixedUpdate()
    {
        User user = UserManager.Instance.User;
        // Refreshed every fixed step from the user's jackpot values for this machine, so the
        // labels follow changes while the dialog is open.
        MiniJackpot.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "MiniJackpot", 0));
        MajorJackpot.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "MajorJackpot", 0));
        GrandJackpot.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "GrandJackpot", 0));
    }
}
