using System;
using System.Collections.Generic;

namespace Engine
{
	public class BuffManager
	{
		public static readonly double[] FreeSpinMultipliers = { 2, 3, 5 };

		private static readonly Random random = new Random();

		public BuffManager()
		{
			ActiveBuffs = new List<Buff>();
		}

		public List<Buff> ActiveBuffs { get; set; }

		public List<Buff> GetValidActiveBuffs(string machineName, string betResource)
		{
			return ActiveBuffs.FindAll(b => b.IsValidFor(machineName, betResource));
		}

		/// <summary>
		/// A melting wild is active while it has turns left; includeSpent also counts one on its last (0) turn.
		/// </summary>
		public bool HasActiveMeltingWild(string machineName, string betResource, bool includeSpent = false)
		{
			return GetValidActiveBuffs(machineName, betResource).Exists(b =>
			{
				MeltingStickySymbolBuff melting = b as MeltingStickySymbolBuff;
				return melting != null && (includeSpent || melting.TurnsRemaining > 0);
			});
		}

		public void ClearBuffs(string machineName, string betResource)
		{
			ActiveBuffs.RemoveAll(b => b.IsValidFor(machineName, betResource));
		}

		/// <summary>
		/// Picks the free-spin multiplier for the coming round and keeps it as a buff on the machine.
		/// </summary>
		public void BuildBuffForMultiplierFreespins(string machineName, out string pickedBuff, out List<string> unpickedBuffs)
		{
			ActiveBuffs.RemoveAll(b => b is FreeSpinMultiplierBuff && b.MachineName == machineName);

			int picked;
			lock (random)
			{
				picked = random.Next(FreeSpinMultipliers.Length);
			}

			unpickedBuffs = new List<string>();
			for (int i = 0; i < FreeSpinMultipliers.Length; i++)
			{
				if (i != picked)
				{
					unpickedBuffs.Add(FormatMultiplier(FreeSpinMultipliers[i]));
				}
			}
			pickedBuff = FormatMultiplier(FreeSpinMultipliers[picked]);

			ActiveBuffs.Add(new FreeSpinMultiplierBuff
			{
				MachineName = machineName,
				Multiplier = FreeSpinMultipliers[picked]
			});
		}

		private static string FormatMultiplier(double multiplier)
		{
			return multiplier + "X";
		}
	}
}
