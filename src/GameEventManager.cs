using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the game events of the remote config and tells which one is running
/// </summary>
public class GameEventManager
{
	private static GameEventManager instance;

	public List<GameEvent> Events = new List<GameEvent>();

	private GameEventManager()
	{
	}

	#region Singleton

	public static GameEventManager Instance
	{
		get
		{
			return instance ?? (instance = new GameEventManager());
		}
	}

	#endregion Singleton

	/// <summary>
	/// The first event in config order whose conditions hold, null when none
	/// </summary>
	public GameEvent ActiveEvent
	{
		get
		{
			return Events.FirstOrDefault(e => e.IsActive());
		}
	}

	/// <summary>
	/// The event that starts next, null when none is scheduled
	/// </summary>
	public GameEvent NextEvent
	{
		get
		{
			DateTime now = DateTime.Now;

			return Events
				.Where(e => e.StartTime.HasValue && e.StartTime.Value > now)
				.OrderBy(e => e.StartTime.Value)
				.FirstOrDefault();
		}
	}
}
