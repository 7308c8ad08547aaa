/*
 * Draws the next card after a high or low guess and shows it. The filter passed to the machine
 * depends on how close the step is to the end. The machine reports success and writes the new
 * value through the out parameter. After the display, a success loops to ChoicesHiLoState with the
 * step plus one; a failure pays the reward and ends the game.
 */
using Engine;
using System;
using UnityEngine;

public class ResultHiLoState : BonusState
{
    int CurValue;
    HiLoChoice Choice;
    bool Success;
    int StepCount;
    int TotalSteps;
    double Bet;

    public ResultHiLoState(double bet, int value, HiLoChoice choice, int steps, int totalSteps)
        : base()
    {
        CurValue = value;
        Choice = choice;
        StepCount = steps;
        TotalSteps = totalSteps;
        Bet = bet;
    }

    public override void EnterState()
    {
        // With TotalSteps 5, step 4 uses StartOrEnd, step 3 uses StartGood and steps 0 to 2 use
        // Good.
        if (StepCount + 1 == TotalSteps)
        {
            // CurValue is overwritten by the drawn card, so the later states carry the new value.
            Success = (Machine as HiLoBonusMachine).GetNextValue(CurValue, Choice, HiLoNextFilter.StartOrEnd, out CurValue);
        }
        else if (StepCount + 1 == TotalSteps - 1)
        {
            Success = (Machine as HiLoBonusMachine).GetNextValue(CurValue, Choice, HiLoNextFilter.StartGood, out CurValue);
        }
        else
        {
            Success = (Machine as HiLoBonusMachine).GetNextValue(CurValue, Choice, HiLoNextFilter.Good, out CurValue);
        }

        (View as HiLoBonusView).DisplayValue(CurValue, false, Success);
        (View as HiLoBonusView).OnDisplayCompleted += new System.Action(ResultHiLoState_OnDisplayCompleted);

        base.EnterState();
    }

    private void ResultHiLoState_OnDisplayCompleted()
    {
        if (Success)
        {
            (View as HiLoBonusView).UpdateRewards(StepCount + 1);
            StateMachine.TransitionTo(new ChoicesHiLoState(Bet, CurValue, StepCount + 1, TotalSteps));
        }
        else
        {
            // StepCount counts the guesses won before this one, since each success adds one;
            // failing at the first guess asks for the reward at step 0.
            double reward = (Machine as HiLoBonusMachine).GetReward(StepCount, Bet);
            User.UpdateResource(new Resource() { Name = Resource.CreditsType, Count = reward });

            // Sets the machine's "_Hilo_Consecutive_Wins" quest resource to 1 with the flag true.
            UserManager.Instance.SetQuestResource((Machine as HiLoBonusMachine).Config.Name + "_Hilo_Consecutive_Wins", 1, true);

            (StateMachine as BonusStateMachine).TotalWinnings = reward;
            (View as HiLoBonusView).GameOver(reward);
        }
    }

    public override void ExitState()
    {
        (View as HiLoBonusView).OnDisplayCompleted -= new System.Action(ResultHiLoState_OnDisplayCompleted);
        base.ExitState();
    }
}
