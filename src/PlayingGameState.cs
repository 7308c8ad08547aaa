/*
 * Top-level state while a slot is being played. Entry subscribes to the slot view's free-spin,
 * bonus-round and double events and to the game's lobby and direct-jump events. Each slot event
 * handler first drops all three slot subscriptions and starts a game transition. It then hooks
 * TransitionMidway to deactivate the UI or refresh the spin button, and TransitionComplete to move
 * to the double, bonus or free-spin state. Leaving for the lobby clears buffs, loads the lobby,
 * moves to loading and may queue a survey; exit turns off UI adjustments.
 */
using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayingGameState : GameState
{
    /// <summary>
    /// Captured when double is pressed so that Double_TransitionComplete can build DoubleGameState
    /// after the fade.
    /// </summary>
    private double winningsForDouble;
    private string parentForDouble;

    public PlayingGameState()
        : base()
    {

    }

    public override void EnterState()
    {
        base.EnterState();

		Debug.Log(CurrentSlot);
		Debug.Log(CurrentSlot.View);
        // ExitState removes none of these; the slot handlers drop them when one fires, and the
        // transition-complete handlers drop OnGotoLobby.
        CurrentSlot.View.OnFreeSpin += new EventHandler<FreeSpinEventArgs>(CurrentSlot_OnFreeSpin);
        CurrentSlot.View.OnBonusRound += new System.EventHandler(View_OnBonusRound);
        CurrentSlot.View.OnDouble += new System.EventHandler(View_OnDouble);
        Game.OnGotoLobby += new System.EventHandler(Game_OnGotoLobby);
        Game.OnDirectSlotJump += new System.EventHandler(Game_OnDirectSlotJump);
        // ExitState sets this back to false.
        Game.UI.UIAdjustmentsAllowed = true;
    }

    private void View_OnDouble(object sender, System.EventArgs e)
    {
        // All three slot events are dropped together, so a further slot event cannot start a
        // second transition.
        CurrentSlot.View.OnFreeSpin -= new EventHandler<FreeSpinEventArgs>(CurrentSlot_OnFreeSpin);
        CurrentSlot.View.OnBonusRound -= new System.EventHandler(View_OnBonusRound);
        CurrentSlot.View.OnDouble -= new System.EventHandler(View_OnDouble);

        // Sums only the credit-type winnings of the last spin; for example, credit wins of 40 and
        // 60 give 100.
        winningsForDouble = (CurrentSlot.LastSpin.AllWinnings().SumResource(Resource.CreditsType));
        parentForDouble = CurrentSlot.SlotMachine.Config.Name;
        (Game.DoubleOrNothing as DoubleOrNothingView).UpdatePrompts(winningsForDouble);

        // The midway handler deactivates the UI, and the completion handler moves to
        // DoubleGameState.
        Game.Transition(TransitionTarget.Double, TransitionType.FadeBlack, null, null);

        Game.TransitionMidway += new System.EventHandler(Game_TransitionMidway);
        Game.TransitionComplete += new System.EventHandler(Double_TransitionComplete);
    }

    private void View_OnBonusRound(object sender, System.EventArgs e)
    {
        Debug.Log("Entering Bonus Round");
        CurrentSlot.View.OnFreeSpin -= new EventHandler<FreeSpinEventArgs>(CurrentSlot_OnFreeSpin);
        CurrentSlot.View.OnBonusRound -= new System.EventHandler(View_OnBonusRound);
        CurrentSlot.View.OnDouble -= new System.EventHandler(View_OnDouble);
        Game.TransitionMidway += new System.EventHandler(Game_TransitionMidway);
        Game.TransitionComplete += new System.EventHandler(Bonus_TransitionComplete);
        
        // Four outcomes are possible. A progressive target applies only when the machine is
        // progressive and the bet qualifies. SameScreenBonusRound picks an instant transition on
        // the main slot rather than a black fade with a touch-to-begin dialog.
        if(GameLogic.IsMachineProgressive(CurrentSlot.SlotMachine.Config.Name) && Game.IsQualifyingBet)
        {
            if (Game.SameScreenBonusRound)
            {
                Game.Transition(TransitionTarget.Progressive, TransitionType.Instant, null, Game.MainSlot);
            }
            else
            {
                Game.Transition(TransitionTarget.Progressive, TransitionType.FadeBlack, new TouchToBeginTransitionDialog(), null);
            }
        }
        else
        {
            if (Game.SameScreenBonusRound)
            {
                Game.Transition(TransitionTarget.Bonus, TransitionType.Instant, null, Game.MainSlot);
            }
            else
            {
                Game.Transition(TransitionTarget.Bonus, TransitionType.FadeBlack, new TouchToBeginTransitionDialog(), null);
            }
        }

        // Logged on every bonus entry, whichever target was chosen.
        StatsManager.Instance.FTUEBonus();
    }

    private void Double_TransitionComplete(object sender, System.EventArgs e)
    {
        Debug.Log("TRANSITION COMPLETE TO DOUBLE");
        // Only OnGotoLobby and this handler are removed here; OnDirectSlotJump stays subscribed.
        Game.OnGotoLobby -= new System.EventHandler(Game_OnGotoLobby);
        Game.TransitionComplete -= new System.EventHandler(Double_TransitionComplete);
        StateMachine.TransitionTo(new DoubleGameState(parentForDouble, winningsForDouble));
    }

    private void Game_TransitionMidway(object sender, System.EventArgs e)
    {
        // Shared by the double and bonus paths; it removes itself so that it runs once per
        // transition.
        Game.TransitionMidway -= new System.EventHandler(Game_TransitionMidway);
        Game.DeactivateUI();
    }

    private void Bonus_TransitionComplete(object sender, System.EventArgs e)
    {
        Debug.Log("TRANSITION COMPLETE TO BONUS");
        Game.OnGotoLobby -= new System.EventHandler(Game_OnGotoLobby);
        Game.TransitionComplete -= new System.EventHandler(Bonus_TransitionComplete);
        // The completion handler removes itself before changing state.
        StateMachine.TransitionTo(new BonusGameState());
    }

    private void Game_OnGotoLobby(object sender, EventArgs e)
    {
        User user = UserManager.Instance.User;

        // Buffs are cleared only when the user, the buff manager, the slot and its machine all
        // exist.
        if (user != null &&
            user.BuffManager != null &&
            this.CurrentSlot != null &&
            this.CurrentSlot.SlotMachine != null)
        {
            user.BuffManager.ClearBuffs(this.CurrentSlot.SlotMachine.Config.Name, this.CurrentSlot.SlotMachine.Config.BetResource);
        }

        Debug.Log("Going");
        if(Game != null)
        {
            Game.LoadLobby();
        }
        else
        {
            Debug.LogError("OnGotoLobbyError - Game is null, this shouldn't happen.");
        }
        Debug.Log("Gone");
        // This runs whether or not Game was null.
        StateMachine.TransitionTo(new InitLoadingGameState());
        Debug.Log("Done Transitioning");
        
        // The survey is considered only when the experiment value is exactly 1.
        if(UserManager.Instance.GetExperiment("NPSSurvey") == 1)
        {
            PopSurvey();
        }
    }
    
    private void PopSurvey()
    {
        User user = UserManager.Instance.User;
        // Both counters are per machine, keyed by the config name plus a suffix.
        double spinCount = user.GetResource("" + this.CurrentSlot.SlotMachine.Config.Name + "_SpinCount").Count;
        double npsVal = user.GetResource("" + this.CurrentSlot.SlotMachine.Config.Name + "_NPSRated").Count;
        double dismissedTime = user.GetResource("NPSDismissedTime").Count;
        // The time is in seconds since DateTime.MinValue, so NPSDismissedTime is compared on that
        // same scale; threeDays is 259,200 seconds.
        double currentTime = System.DateTime.UtcNow.Subtract (DateTime.MinValue).TotalSeconds;
        double threeDays = 3 * 24 * 60 * 60;
        double diff = currentTime - dismissedTime;
        
        // For example, 150 spins, no rating yet and a dismissal four days ago show the dialog;
        // exactly 100 spins does not qualify.
        if(spinCount > 100 && npsVal == 0 && diff > threeDays)
        {
            NPSDialog dialog = Game.UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog");
            dialog.Init(this.CurrentSlot.SlotMachine.Config.Name, spinCount);
            Game.UI.DialogManager.Queue(dialog, false);
            // Detached from its parent and marked DontDestroyOnLoad, the dialog survives Unity
            // scene loads.
            dialog.transform.parent = null;
            UnityEngine.Object.DontDestroyOnLoad(dialog.gameObject);
        }
    }
	
	private void CurrentSlot_OnFreeSpin(object sender, FreeSpinEventArgs e)
	{
        Debug.Log("FREE SPIN TIME");
        CurrentSlot.View.OnFreeSpin -= new EventHandler<FreeSpinEventArgs>(CurrentSlot_OnFreeSpin);
        CurrentSlot.View.OnBonusRound -= new System.EventHandler(View_OnBonusRound);
        CurrentSlot.View.OnDouble -= new System.EventHandler(View_OnDouble);

        // A trade source wins first; the config's FreespinTransition value then picks between
        // "SelectMultiplier", "Quick" and the touch-to-begin default.
        if (!string.IsNullOrEmpty(e.TradeSource))
        {
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhiteFast, new TradeDialog() { TradeSource = e.TradeSource }, null);
        }
        else if (CurrentSlot.SlotMachine.Config.FreespinTransition == "SelectMultiplier")
        {
            string pickedBuff;
            List<string> unpickedBuffs;
            // The buff manager fills the picked and unpicked buff values that the pick dialog
            // shows.
            UserManager.Instance.User.BuffManager.BuildBuffForMultiplierFreespins(CurrentSlot.SlotMachine.Config.Name, out pickedBuff, out unpickedBuffs);

            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhite, new PickRewardTransitionDialog() { PickedValue = pickedBuff, UnpickedValue = unpickedBuffs }, null);
        } else if (CurrentSlot.SlotMachine.Config.FreespinTransition == "Quick")
        {
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhiteFast, null, null);
        }
        else
        {
            TouchToBeginTransitionDialog ttb = new TouchToBeginTransitionDialog();
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhite, ttb, null);
        }
        

        // The free-spin path uses its own midway handler, which updates the spin button instead of
        // deactivating the UI.
        Game.TransitionComplete += new System.EventHandler(FreeSpin_TransitionComplete);
        Game.TransitionMidway += new EventHandler(Game_TransitionMidway2);

        StatsManager.Instance.FTUEFreeSpin();
    }

    private void Game_TransitionMidway2(object sender, System.EventArgs e)
    {
        Game.TransitionMidway -= new System.EventHandler(Game_TransitionMidway2);

        // Shows the user's FreeSpin count as text on the spin button halfway through the
        // transition.
        Game.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", UserManager.Instance.User.GetResource("FreeSpin").Count.ToString());
    }

    private void FreeSpin_TransitionComplete(object sender, System.EventArgs e)
    {
        Game.OnGotoLobby -= new System.EventHandler(Game_OnGotoLobby);
        // OnGotoLobby and this handler are removed before the state changes.
        Game.TransitionComplete -= new System.EventHandler(FreeSpin_TransitionComplete);
        StateMachine.TransitionTo(new FreeSpinGameState());
    }

    private void Game_OnDirectSlotJump(object sender, System.EventArgs e)
    {
        // A direct jump goes straight to LobbyGameState, not to the loading state.
        Game.OnGotoLobby -= new System.EventHandler(Game_OnGotoLobby);
        Game.OnDirectSlotJump -= new System.EventHandler(Game_OnDirectSlotJump);
		UserManager.Instance.User.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);
        StateMachine.TransitionTo(new LobbyGameState());
    }

    public override void ExitState()
    {
        Game.UI.UIAdjustmentsAllowed = false;
        base.ExitState();
    }
}
