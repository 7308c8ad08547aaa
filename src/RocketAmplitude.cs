/*
 * Keeps analytics state in one lazily made instance and writes each call to the Unity log instead
 * of sending it. init stores the key that Initialized tests, and sessions keep a UTC start time.
 * User properties are merged into a dictionary, while events and revenue are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's wrapper around the Amplitude analytics service. There is no Amplitude service here:
/// sessions, user data and events are kept and written to the log.
/// </summary>
public class RocketAmplitude
{
	private static RocketAmplitude instance;

	/// <summary>Verbose logging: user properties are logged too</summary>
	public bool logging;

	private string apiKey;
	private string userId;
	private bool useAdvertisingId;
	private DateTime? sessionStart;
	private readonly Dictionary<string, object> userProperties = new Dictionary<string, object>();

	private RocketAmplitude()
	{
	}

	#region Singleton

	public static RocketAmplitude Instance
	{
		get
		{
			return instance ?? (instance = new RocketAmplitude());
		}
	}

	#endregion Singleton

	public bool Initialized
	{
		get { return !string.IsNullOrEmpty(apiKey); }
	}

	public string UserId
	{
		get { return userId; }
	}

	/// <summary>
	/// Use the advertising id as device id
	/// </summary>
	public void UseAdID()
	{
		// Only changes init's log line, so it shows only when called before init.
		useAdvertisingId = true;
	}

	public void init(string apiKey)
	{
		this.apiKey = apiKey;
		Debug.Log("Amplitude: initialized" + (useAdvertisingId ? " (advertising id)" : string.Empty));
	}

	public void startSession()
	{
		sessionStart = DateTime.UtcNow;
		Debug.Log("Amplitude: session started");
	}

	public void endSession()
	{
		if (sessionStart.HasValue)
		{
			// Logs only when a session was started; the length is cut to whole seconds, e.g. 95.7
			// s logs as 95s.
			Debug.Log("Amplitude: session ended after " + (int)(DateTime.UtcNow - sessionStart.Value).TotalSeconds + "s");
			sessionStart = null;
		}
	}

	public void setUserId(string userId)
	{
		this.userId = userId;
		Debug.Log("Amplitude: user id " + userId);
	}

	public void setUserProperties(Dictionary<string, object> properties)
	{
		if (properties == null)
		{
			return;
		}

		foreach (KeyValuePair<string, object> property in properties)
		{
			// Later values overwrite earlier ones with the same key; properties are kept even when
			// logging is off.
			userProperties[property.Key] = property.Value;
		}

		if (logging)
		{
			Debug.Log("Amplitude: user properties " + Format(properties));
		}
	}

	public void logEvent(string eventName, Dictionary<string, object> properties)
	{
		Debug.Log("Amplitude: event " + eventName + (properties != null && properties.Count > 0 ? " " + Format(properties) : string.Empty));
	}

	public void logRevenue(string productId, int quantity, double price)
	{
		// The price always shows two decimals, e.g. 5 as 5.00.
		Debug.Log(string.Format("Amplitude: revenue {0} x{1} at {2:0.00}", productId, quantity, price));
	}

	private static string Format(Dictionary<string, object> properties)
	{
		// E.g. level=5 and vip=null give {level=5, vip=null}, in the dictionary's enumeration
		// order.
		return "{" + string.Join(", ", properties.Select(p => p.Key + "=" + (p.Value == null ? "null" : Convert.ToString(p.Value))).ToArray()) + "}";
	}
}
