using System;
using System.Collections.Generic;

/// <summary>
/// One game shown in a multi-game promotion
/// </summary>
public class MultiPromoEntry
{
	public string ID;
	public string ImageURL;
	public string LinkURL;

	/// <summary>App prefix of the promoted game</summary>
	public string GameCode;

	public MultiPromoEntry()
	{
	}

	public MultiPromoEntry(Dictionary<string, object> config)
	{
		ID = GetString(config, "ID");
		ImageURL = GetString(config, "ImageURL");
		LinkURL = GetString(config, "LinkURL");
		GameCode = GetString(config, "GameCode");
	}

	private static string GetString(Dictionary<string, object> config, string key)
	{
		object value;
		return config.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : string.Empty;
	}
}
