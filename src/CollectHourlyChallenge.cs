using System.Collections.Generic;

/// This class represents a Collect Hourly Acceptance Criteria in the Collect Hourly Challenge
public class CollectHourlyChallenge : Challenge {
	public const string ConfigKey = "CollectHourly";

	/// This class represents a Collect Hourly Acceptance Criteria in the Collect Hourly Challenge
	public CollectHourlyChallenge(Dictionary<string, object> value) : base(value) {
		// Overwrites the base-assigned values with no target machines and one minimum bet of 0.
		this.TargetMachines = new string[] {};
		this.MinBets = new List<double>{0.0};
	}
}
