using System.Collections.Generic;

/// This class represents a Bet Acceptance Criteria in the Bet Challenge
public class BetChallenge : Challenge {
	/// <summary>
	/// Const, so assemblies that reference it keep the old value until rebuilt.
	/// </summary>
	public const string ConfigKey = "Bet";

	/// This class represents a Bet Acceptance Criteria in the Bet Challenge
	public BetChallenge(Dictionary<string, object> value) : base(value) {}
}
