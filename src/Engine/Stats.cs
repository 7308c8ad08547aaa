/*
 * Holds a player's dates, session and payer flags, counters and economy flows as settable
 * properties. Only the credit inflow and outflow maps are updated here, through TrackInflow and
 * TrackOutflow, which both sum amounts per source through Add.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	public class Stats
	{
		public Stats()
		{
			CreditInflow = new Dictionary<string, double>();
			CreditOutflow = new Dictionary<string, double>();
			WheelSpinInflow = new Dictionary<string, double>();
			VIPPointInflow = new Dictionary<string, double>();
		}

		#region Dates

		public DateTime? InstallDate { get; set; }
		public DateTime? LastPossibleSessionEnd { get; set; }
		public DateTime? LastPlayed { get; set; }
		public DateTime? LastPlayedDay { get; set; }
		public DateTime? LastPurchase { get; set; }

		#endregion

		#region Session and payer state

		public bool SessionDataFlushed { get; set; }
		public bool HasSpunOnceThisSession { get; set; }
		public bool PayerStatus { get; set; }
		public bool IsHighRoller { get; set; }
		public string RegisteredEmail { get; set; }

		#endregion

		#region Counters

		public double SumPurchases { get; set; }
		public double FirstPurchasePrice { get; set; }
		public double TotalSpend { get; set; }
		public double SumBets { get; set; }
		public int TotalTransactions { get; set; }
		public int BetCount { get; set; }
		public int SpinCount { get; set; }
		public int WheelSpinCount { get; set; }
		public int? FirstPurchaseLevel { get; set; }
		public int? FirstPurchaseTenure { get; set; }

		#endregion

		#region Economy flows

		public Dictionary<string, double> CreditInflow { get; set; }
		public Dictionary<string, double> CreditOutflow { get; set; }
		public Dictionary<string, double> WheelSpinInflow { get; set; }
		public Dictionary<string, double> VIPPointInflow { get; set; }

		/// <summary>
		/// The map is settable and may have been set to null, so it is recreated first and Add
		/// always gets a map.
		/// </summary>
		public void TrackInflow(string source, double amount)
		{
			if (CreditInflow == null)
			{
				CreditInflow = new Dictionary<string, double>();
			}
			Add(CreditInflow, source, amount);
		}

		public void TrackOutflow(string source, double amount)
		{
			if (CreditOutflow == null)
			{
				CreditOutflow = new Dictionary<string, double>();
			}
			Add(CreditOutflow, source, amount);
		}

		/// <summary>
		/// TryGetValue leaves current at 0 for a new source, so TrackInflow("Shop", 50) then
		/// TrackInflow("Shop", 20) stores 70, and a negative amount lowers the total. Dictionary
		/// keys cannot be null, so a null source is summed under the empty-string key.
		/// </summary>
		private static void Add(Dictionary<string, double> flows, string source, double amount)
		{
			double current;
			flows.TryGetValue(source ?? string.Empty, out current);
			flows[source ?? string.Empty] = current + amount;
		}

		#endregion
	}
}
