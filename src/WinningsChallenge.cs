using System.Collections.Generic;

/// This class represents a Winnings Acceptance Criteria in the Winnings Challenge
public class WinningsChallenge : Challenge {
	/// <summary>
	/// Const values are copied into calling code at compile time.
	/// </summary>
	public const string ConfigKey = "Winnings";

	/// This class represents a Winnings Acceptance Criteria in the Winnings Challenge
	public WinningsChallenge(Dictionary<string, object> value) : base(value) {}
}
