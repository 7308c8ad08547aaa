/*
 * Binds one bet amount to a button: OnClick forwards the amount fixed at construction to the
 * dialog's NotifyBetSelected.
 */
using UnityEngine;

public class ProgressiveBetButtonLogic
{
    protected ProgressiveBetDialog Dialog;
    protected double BetAmount;

    public ProgressiveBetButtonLogic(ProgressiveBetDialog dialog, double betAmount)
    {
        Dialog = dialog;
        BetAmount = betAmount;
    }

    public void OnClick()
    {
        Dialog.NotifyBetSelected(BetAmount);
    }
}
