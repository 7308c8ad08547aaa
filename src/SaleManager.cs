using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Keeps the sales of the purchase config and decides which one, if any, is running for the player.
/// A timed sale starts the first time it is picked, runs for its Duration, then rests for its CoolDown;
/// its start time is kept in User.SaleTimestamps under the sale's key.
/// </summary>
public class SaleManager
{
	private static SaleManager instance;

	private readonly List<Sale> sales = new List<Sale>();

	// Sale conditions may ask for the active sale (SaleCondition). While the sales are being
	// evaluated no sale has been picked yet, so the answer is none.
	private bool evaluating;

	private SaleManager()
	{
	}

	#region Singleton

	public static SaleManager Instance
	{
		get
		{
			return instance ?? (instance = new SaleManager());
		}
	}

	#endregion Singleton

	public IList<Sale> Sales
	{
		get { return sales.AsReadOnly(); }
	}

	/// <summary>
	/// Adds a sale from the config; a sale with the same key replaces the earlier one
	/// </summary>
	public void AddSale(Sale sale)
	{
		if (sale == null)
		{
			return;
		}

		sales.RemoveAll(s => s.Key == sale.Key);
		sales.Add(sale);
	}

	/// <summary>
	/// The sale running now, null when none
	/// </summary>
	public Sale ActiveSale
	{
		get
		{
			if (evaluating)
			{
				return null;
			}

			evaluating = true;
			try
			{
				return FindActiveSale();
			}
			finally
			{
				evaluating = false;
			}
		}
	}

	private Sale FindActiveSale()
	{
		User user = UserManager.Instance.User;
		if (user == null || sales.Count == 0)
		{
			return null;
		}

		DateTime now = DateTime.UtcNow;

		// Highest priority first; equal priorities keep config order
		foreach (Sale sale in sales.OrderByDescending(s => s.Priority))
		{
			if (!sale.AreConditionsValid())
			{
				continue;
			}

			if (!sale.IsTimed)
			{
				return sale;
			}

			DateTime start;
			if (user.SaleTimestamps.TryGetValue(sale.Key, out start))
			{
				DateTime end = start + sale.Duration;

				if (now < end)
				{
					return sale;
				}

				if (now < end + sale.CoolDown)
				{
					// Resting after its last run
					continue;
				}
			}

			// Start (or restart) the sale now
			user.SaleTimestamps[sale.Key] = now;
			return sale;
		}

		return null;
	}

	/// <summary>
	/// Time left in a timed sale; zero for an untimed or finished sale
	/// </summary>
	public TimeSpan CalculateTimeRemaining(Sale sale)
	{
		User user = UserManager.Instance.User;
		if (sale == null || !sale.IsTimed || user == null)
		{
			return TimeSpan.Zero;
		}

		DateTime start;
		if (!user.SaleTimestamps.TryGetValue(sale.Key, out start))
		{
			return sale.Duration;
		}

		TimeSpan remaining = start + sale.Duration - DateTime.UtcNow;
		return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
	}

	/// <summary>
	/// Time left in the sale as "H:MM:SS"; empty for an untimed sale, which shows no timer
	/// </summary>
	public string FormatRemainingTime(Sale sale)
	{
		if (sale == null || !sale.IsTimed)
		{
			return string.Empty;
		}

		TimeSpan remaining = CalculateTimeRemaining(sale);
		return string.Format("{0}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
	}

	/// <summary>
	/// When the given sale may next start, for a timed sale that has run before; null otherwise
	/// </summary>
	public DateTime? GetNextStartTime(Sale sale)
	{
		User user = UserManager.Instance.User;
		DateTime start;

		if (sale == null || !sale.IsTimed || user == null || !user.SaleTimestamps.TryGetValue(sale.Key, out start))
		{
			return null;
		}

		return start + sale.Duration + sale.CoolDown;
	}
}
