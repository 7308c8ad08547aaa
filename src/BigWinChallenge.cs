using System;
using System.Collections.Generic;

/// This class represents a Big Win Acceptance Criteria in the Big Win Challenge
public class BigWinChallenge : Challenge {
	public const string ConfigKey = "BigWin";
	public double? BigWinThreshold;
	/// This class represents a Big Win Acceptance Criteria in the Big Win Challenge
	public BigWinChallenge(Dictionary<string, object> value) : base (value) {
		// A missing key leaves the threshold null, but a key holding null converts to 0.
		this.BigWinThreshold = value.ContainsKey("BigWinThreshold") ? Convert.ToDouble(value["BigWinThreshold"])
			: (double?)null;
	}
}
