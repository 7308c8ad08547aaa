using Engine;
using UnityEngine;

/// <summary>
/// This is the game state for when all the game ui objects are allocated and put in place, the loading sreen
/// is up
/// </summary>
public class InitLoadingGameState : GameState
{

    /// <summary>
    /// Adds no behaviour of its own. It only marks the loading phase.
    /// </summary>
    public InitLoadingGameState()
        : base()
    {
    }
}
