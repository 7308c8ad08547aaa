using System.Collections.Generic;

/// This class represents a Spin Acceptance Criteria in the Spin Challenge
public class SpinChallenge : Challenge {
	/// <summary>
	/// Adds no fields; the base constructor reads the whole dictionary.
	/// </summary>
	public const string ConfigKey = "Spin";

	/// This class represents a Spin Acceptance Criteria in the Spin Challenge
	public SpinChallenge(Dictionary<string, object> value) : base(value) {}
}
