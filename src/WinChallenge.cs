using System.Collections.Generic;

/// This class represents a Win Challenge -- whenever the player wins a game
public class WinChallenge : Challenge {
	/// <summary>
	/// No criteria beyond what the base constructor reads from the dictionary.
	/// </summary>
	public const string ConfigKey = "Win";

	/// This class represents a Win Acceptance Criteria in the Win Challenge
	public WinChallenge(Dictionary<string, object> value) : base(value) {}
}
