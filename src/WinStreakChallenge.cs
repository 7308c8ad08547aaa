using System;
using System.Collections.Generic;

/// This class represents a Win Streak Acceptance Criteria in the Win Streak Challenge
public class WinStreakChallenge : Challenge {
	public const string ConfigKey = "WinStreak";
	public int StreakLength;

	/// This class represents a Win Streak Acceptance Criteria in the Win Streak Challenge
	public WinStreakChallenge(Dictionary<string, object> value) : base(value) {
		// A missing StreakLength key throws KeyNotFoundException; a null value converts to 0.
		this.StreakLength = Convert.ToInt32(value["StreakLength"]);
	}
}
