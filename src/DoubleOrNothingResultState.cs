/*
 * Resolves one double-or-nothing action. Taking the winnings ends the game at once. Otherwise the
 * machine resolves a colour guess (Double) or a card guess (Quad), replaces the running winnings
 * and shows the drawn card. When the view reports that the display has finished, the game ends on
 * a zero balance or after the fifth round; otherwise it loops back to a choice state. Ending
 * applies only the net change from the starting winnings and records stats, ad hooks and the
 * total.
 */
using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DoubleOrNothingResultState : BonusState
{
    private DoubleOrNothingAction userAction;
    private double currentWinnings;
    private double startingWinnings;
    private int betNumber;

    public DoubleOrNothingResultState(DoubleOrNothingAction action, double winnings, double start, int number)
        : base()
    {
        userAction = action;
        currentWinnings = winnings;
        betNumber = number;
        startingWinnings = start;
    }

    public override void EnterState()
    {
        base.EnterState();

        // This path never subscribes to OnDisplayCompleted, so End runs directly.
        if (userAction.TakeWinnings)
        {
            End();
        }
        else
        {
            DoubleOrNothingCard card;
            double updatedWinnings = 0;

            (View as DoubleOrNothingView).OnDisplayCompleted += new System.Action(DoubleOrNothingResultState_OnDisplayCompleted);

            // If both selections are None, neither branch runs: the winnings stay the same and no
            // card is shown.
            if (userAction.DoubleSelection != DoubleOrNothingColor.None)
            {
                // betNumber == 0 tells the machine that this is the first gamble; the new balance
                // comes back through the out parameter.
                card = (Machine as DoubleOrNothingMachine).Double(User.DoubleOrNothingData, userAction.DoubleSelection, currentWinnings, User.BetAmount, betNumber == 0, UserManager.Instance.GetExperiment("DON"), out updatedWinnings);
                currentWinnings = updatedWinnings;

                (View as DoubleOrNothingView).DisplayValue(card, currentWinnings == 0);
            }
            else if (userAction.QuadSelection != DoubleOrNothingCard.None)
            {
                card = (Machine as DoubleOrNothingMachine).Quad(User.DoubleOrNothingData, userAction.QuadSelection, currentWinnings, User.BetAmount, betNumber == 0, UserManager.Instance.GetExperiment("DON"), out updatedWinnings);
                currentWinnings = updatedWinnings;

                (View as DoubleOrNothingView).DisplayValue(card, currentWinnings == 0);
            }
        }
    }

    private void End()
    {
        // Only the difference is applied: starting at 500 and ending at 2000 credits +1500, while
        // losing everything from 500 gives -500. The same net value becomes TotalWinnings.
        double updatedWinnings = currentWinnings - startingWinnings;
        User.UpdateResource(new Resource() { Name = Resource.CreditsType, Count = updatedWinnings });

        if (updatedWinnings > 0)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "DoubleOrNothing", updatedWinnings);
        }
        else if (updatedWinnings < 0)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Outflow", "DoubleOrNothing", -updatedWinnings);
            // A loss above 10,000 and below 100,000 fires the small hook, and 100,000 or more
            // fires the big one; losses of 10,000 or less fire neither.
            if (-updatedWinnings > 10000 && -updatedWinnings < 100000)
            {
                AdManager.Instance.TriggerAdHook("sale_after_megabet_loss_small", true);
            }
            else if (-updatedWinnings >= 100000)
            {
                AdManager.Instance.TriggerAdHook("sale_after_megabet_loss_big", true);
            }
        }

        (StateMachine as BonusStateMachine).TotalWinnings = updatedWinnings;
        // "loss" is true only when the balance reached zero; "bets" is the zero-based round index.
        Dictionary<string, object> logParams = new Dictionary<string, object>{{"loss", (currentWinnings == 0).ToString()}, {"bets", betNumber.ToString()}};

        StatsManager.Instance.LogEvent("DoubleOrNothingExit", logParams);
        (View as DoubleOrNothingView).GameOver(currentWinnings == 0);
    }

    private void DoubleOrNothingResultState_OnDisplayCompleted()
    {
        (View as DoubleOrNothingView).UpdatePrompts(currentWinnings);
        // Rounds are zero-based, so betNumber 4 is the fifth gamble and forces End even on a win.
        if (currentWinnings == 0 || betNumber == 4)
        {
            End();
        }
        else
        {
            // The starting winnings pass through unchanged so that End can still compute the net
            // result.
            StateMachine.TransitionTo(new DoubleOrNothingChoiceState(currentWinnings, startingWinnings, betNumber + 1));
        }
    }

    public override void ExitState()
    {
        base.ExitState();

        (View as DoubleOrNothingView).OnDisplayCompleted -= new System.Action(DoubleOrNothingResultState_OnDisplayCompleted);
    }
}
