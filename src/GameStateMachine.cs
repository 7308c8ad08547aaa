/*
 * Holds the game and lobby logic shared by top-level states. A lazily created static Instance
 * exists beside instances built from a GameLogic, and the two are separate objects.
 */
using Engine;

public class GameStateMachine : BaseStateMachine
{
    /// <summary>
    /// Used only by Instance, which therefore starts with Game and Lobby unset.
    /// </summary>
    private GameStateMachine() : base() { }
    public GameStateMachine(GameLogic game)
        : base()
    {
        Game = game;
    }

	private static GameStateMachine instance;
    public static GameStateMachine Instance {
        get {
			if(instance == null)
			{
				instance = new GameStateMachine();
			}
			return instance;
        }
    }
    public GameLogic Game { get; set; }

    public ScreenStateMachine CurrentStateMachine
    {
        get
        {
            // Throws a NullReferenceException if read before Game is assigned.
            return Game.CurrentScreenStateMachine;
        }
    }

    public LobbyLogic Lobby { get; set; }
}
