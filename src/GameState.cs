/*
 * Base class for top-level game states. It reaches the game, the lobby and the current screen
 * machine through the owning GameStateMachine. Each property re-reads through casts on every
 * access. GameStateMachine yields null for another owner type, while Game and Lobby would throw in
 * that case.
 */
using Engine;
using UnityEngine;

public class GameState : BaseState
{
    public GameState()
        : base()
    {

    }

    public GameStateMachine GameStateMachine
    {
        get
        {
            return StateMachine as GameStateMachine;
        }
    }

    public GameLogic Game
    {
        get
        {
            return (StateMachine as GameStateMachine).Game;
        }
    }

    public SlotsStateMachine CurrentSlot
    {
        get
        {
            // This yields null when the current screen machine is not a slots machine;
            // CurrentBonus does the same for bonus machines.
            return Game.CurrentScreenStateMachine as SlotsStateMachine;
        }
    }

    public BonusStateMachine CurrentBonus
    {
        get
        {
            return Game.CurrentScreenStateMachine as BonusStateMachine;
        }
    }

    public LobbyLogic Lobby
    {
        get
        {
            return (StateMachine as GameStateMachine).Lobby;
        }
    }

    /// <summary>
    /// Does nothing by default; LobbyGameState overrides it to move on to play.
    /// </summary>
    public virtual void TransitionComplete()
    {
    }
}
