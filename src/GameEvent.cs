using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A timed game event from the remote config: a lobby dialog, a start notification and gameplay modifiers
/// that apply while its conditions (usually a date range) hold.
/// </summary>
public class GameEvent
{
	public GameEvent(string name, string imageURL, Color fontColor, string comingSoon, string startNotifTitle, string startNotifSubtitle, List<Condition> conditions, List<Modifier> modifiers)
	{
		Key = name;
		ImageURL = imageURL;
		FontColor = fontColor;
		ComingSoon = comingSoon;
		StartNotifTitle = startNotifTitle;
		StartNotifSubtitle = startNotifSubtitle;
		Conditions = conditions ?? new List<Condition>();
		Modifiers = modifiers ?? new List<Modifier>();
	}

	public string Key { get; private set; }

	/// <summary>Image of the event's lobby dialog</summary>
	public string ImageURL { get; private set; }

	public Color FontColor { get; private set; }

	/// <summary>Text shown before the event starts</summary>
	public string ComingSoon { get; private set; }

	public string StartNotifTitle { get; private set; }

	public string StartNotifSubtitle { get; private set; }

	public List<Condition> Conditions { get; private set; }

	public List<Modifier> Modifiers { get; private set; }

	public bool IsActive()
	{
		return Condition.AreConditionsValid(Conditions);
	}

	/// <summary>
	/// Local start time of the event, from its date range condition; null when it has none
	/// </summary>
	public DateTime? StartTime
	{
		get
		{
			DateRangeCondition range = Conditions.OfType<DateRangeCondition>().FirstOrDefault();
			if (range == null || range.StartDate == DateTime.MaxValue)
			{
				return null;
			}

			return range.StartDate;
		}
	}

	/// <summary>
	/// Local end time of the event, from its date range condition; null when it has none
	/// </summary>
	public DateTime? EndTime
	{
		get
		{
			DateRangeCondition range = Conditions.OfType<DateRangeCondition>().FirstOrDefault();
			if (range == null || range.EndDate == DateTime.MinValue)
			{
				return null;
			}

			return range.EndDate;
		}
	}

	/// <summary>
	/// Key in User.Dates of when the event dialog was last shown
	/// </summary>
	public string GetDialogSeenKey()
	{
		return "GameEventDialogSeen_" + Key;
	}
}
