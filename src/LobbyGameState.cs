using Engine;
using System;
using UnityEngine;

/// <summary>
/// This is the game state for when the lobby is loaded
/// </summary>
public class LobbyGameState : GameState
{

    public LobbyGameState()
        : base()
    {

    }

    public override void EnterState()
    {
        base.EnterState();

        // Lobby may not be set yet, so the reload hook is only attached, and later detached, when
        // it is present.
        if (Lobby != null)
        {
            Lobby.ReloadLobby += new Action(Lobby_ReloadLobby);
        }
    }

    private void Lobby_ReloadLobby()
    {
        StateMachine.TransitionTo(new InitLoadingGameState());
        // the lobby reloads in place: once reloaded it is the lobby again, as at its start
        StateMachine.TransitionTo(new LobbyGameState());
    }

    /// <summary>
    /// Any transition that completes while in the lobby leads into slot play.
    /// </summary>
    public override void TransitionComplete()
    {
        StateMachine.TransitionTo(new PlayingGameState());
    }

    public override void ExitState()
    {
        if (Lobby != null)
        {
            Lobby.ReloadLobby -= new Action(Lobby_ReloadLobby);
        }

        base.ExitState();
    }
}
