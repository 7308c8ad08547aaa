using System;
using System.Collections.Generic;

/// This class represents a Lose Streak Acceptance Criteria in the Lose Streak Challenge
public class LoseStreakChallenge : Challenge {
	public const string ConfigKey = "LoseStreak";
	public int StreakLength;

	/// This class represents a Lose Streak Acceptance Criteria in the Lose Streak Challenge
	public LoseStreakChallenge(Dictionary<string, object> value) : base(value) {
		// StreakLength is required: a missing key throws KeyNotFoundException, a null value
		// becomes 0.
		this.StreakLength = Convert.ToInt32(value["StreakLength"]);
	}
}
