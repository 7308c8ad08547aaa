using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A promotion showing several of the studio's games at once, valid within a date range
/// </summary>
public class MultiPromo
{
	public string ID;
	public List<MultiPromoEntry> Entries;

	/// <summary>Local start time; null = already started</summary>
	public DateTime? Start;

	/// <summary>Local end time; null = never ends</summary>
	public DateTime? End;

	public MultiPromo()
	{
		Entries = new List<MultiPromoEntry>();
	}

	public MultiPromo(Dictionary<string, object> config) : this()
	{
		object value;

		if (config.TryGetValue("ID", out value) && value != null)
		{
			ID = Convert.ToString(value);
		}

		Start = ParseDate(config, "Start");
		End = ParseDate(config, "End");

		List<object> entries = config.TryGetValue("Entries", out value) ? value as List<object> : null;
		if (entries != null)
		{
			Entries = entries.OfType<Dictionary<string, object>>().Select(e => new MultiPromoEntry(e)).ToList();
		}
	}

	public bool IsValid(DateTime now)
	{
		return (!Start.HasValue || Start.Value <= now) && (!End.HasValue || now <= End.Value);
	}

	private static DateTime? ParseDate(Dictionary<string, object> config, string key)
	{
		object value;
		DateTime date;

		if (config.TryGetValue(key, out value) && value != null && DateTime.TryParse(Convert.ToString(value), out date))
		{
			return date;
		}

		return null;
	}
}
