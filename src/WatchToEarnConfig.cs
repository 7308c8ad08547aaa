using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Settings of watch to earn, read from the attributes of a &lt;WatchToEarnConfig&gt; variant of the bundle config
/// </summary>
public class WatchToEarnConfig
{
	public const int DefaultReward = 500;

	public WatchToEarnConfig()
	{
		Reward = DefaultReward;
		DailyLimit = 5;
		MinLevel = 1;
		CooldownMinutes = 0;
	}

	public WatchToEarnConfig(Dictionary<string, string> attributes) : this()
	{
		if (attributes == null)
		{
			return;
		}

		Reward = GetInt(attributes, "Reward", Reward);
		DailyLimit = GetInt(attributes, "DailyLimit", DailyLimit);
		MinLevel = GetInt(attributes, "MinLevel", MinLevel);
		CooldownMinutes = GetDouble(attributes, "CooldownMinutes", CooldownMinutes);
	}

	/// <summary>Credits for one watched video</summary>
	public int Reward { get; private set; }

	/// <summary>Videos a day; 0 = no limit</summary>
	public int DailyLimit { get; private set; }

	/// <summary>Lowest player level offered watch to earn</summary>
	public int MinLevel { get; private set; }

	/// <summary>Minutes between two videos</summary>
	public double CooldownMinutes { get; private set; }

	private static int GetInt(Dictionary<string, string> attributes, string key, int fallback)
	{
		string text;
		int value;
		return attributes.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
	}

	private static double GetDouble(Dictionary<string, string> attributes, string key, double fallback)
	{
		string text;
		double value;
		return attributes.TryGetValue(key, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
	}
}
