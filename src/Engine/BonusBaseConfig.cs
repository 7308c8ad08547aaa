using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Engine
{
	/// <summary>
	/// A machine's bonus game, read from the Bonus element of its config:
	/// <code>
	/// &lt;Bonus Type="MoneyBags" [Name="..."] [UseAnteResource="false"] [NumPicks="3"] [Boxes="9"] [Balls="5"] [Rows="4"] [MaxSpins="3"]&gt;
	///   &lt;Prize Value="5" Weight="10" [Resource="Credits"] [Label="..."] [Graphic="..."] [Jackpot="MiniJackpot"] [SpinAgain="false"] /&gt;
	///   &lt;Wheel&gt;&lt;Prize ... /&gt;&lt;/Wheel&gt;
	/// &lt;/Bonus&gt;
	/// </code>
	/// Type is one of PickRandom, DealNoDeal, MoneyBags, FindPair, HiLo, Wheel, Pachinko, PyramidProgressive,
	/// MegaWheel, TripleWheel; the bonus view is "&lt;Type&gt;BonusView". Name defaults to the machine's name.
	/// Prizes are the game's outcomes (for Hi-Lo the ladder: the Nth prize pays for N right guesses and weighs
	/// how often a run ends there); Wheel elements hold the wheels of a triple wheel.
	/// </summary>
	public class BonusBaseConfig
	{
		public BonusBaseConfig()
		{
			Type = string.Empty;
			Name = string.Empty;
			NumPicks = 3;
			Boxes = 9;
			Balls = 5;
			Rows = 4;
			MaxSpins = 3;
			Prizes = new List<BonusPrize>();
			Wheels = new List<List<BonusPrize>>();
		}

		public string Type { get; set; }

		public string Name { get; set; }

		/// <summary>Whether the stake is the ante collected in "BonusFragment&lt;Name&gt;Ante" rather than the bet.</summary>
		public bool UseAnteResource { get; set; }

		/// <summary>Picks or offers the player gets.</summary>
		public int NumPicks { get; set; }

		/// <summary>Boxes, cards or tiles in a row on the board.</summary>
		public int Boxes { get; set; }

		public int Balls { get; set; }

		public int Rows { get; set; }

		public int MaxSpins { get; set; }

		public List<BonusPrize> Prizes { get; set; }

		public List<List<BonusPrize>> Wheels { get; set; }

		/// <summary>The bonus of a machine config; null when it has none.</summary>
		public static BonusBaseConfig Read(XElement e, string machineName)
		{
			if (e == null)
			{
				return null;
			}

			BonusBaseConfig config = new BonusBaseConfig();
			config.Type = (string)e.Attribute("Type") ?? string.Empty;
			config.Name = (string)e.Attribute("Name") ?? machineName ?? string.Empty;
			config.UseAnteResource = (bool?)e.Attribute("UseAnteResource") ?? false;
			config.NumPicks = (int?)e.Attribute("NumPicks") ?? config.NumPicks;
			config.Boxes = (int?)e.Attribute("Boxes") ?? config.Boxes;
			config.Balls = (int?)e.Attribute("Balls") ?? config.Balls;
			config.Rows = (int?)e.Attribute("Rows") ?? config.Rows;
			config.MaxSpins = (int?)e.Attribute("MaxSpins") ?? config.MaxSpins;
			config.Prizes = e.Elements("Prize").Select(ReadPrize).ToList();
			config.Wheels = e.Elements("Wheel").Select(w => w.Elements("Prize").Select(ReadPrize).ToList()).ToList();
			return config;
		}

		private static BonusPrize ReadPrize(XElement e)
		{
			BonusPrize prize = new BonusPrize();
			prize.Value = (double?)e.Attribute("Value") ?? 0;
			prize.Weight = (double?)e.Attribute("Weight") ?? 1;
			prize.Resource = (string)e.Attribute("Resource") ?? Resource.CreditsType;
			prize.Label = (string)e.Attribute("Label") ?? string.Empty;
			prize.Graphic = (string)e.Attribute("Graphic") ?? string.Empty;
			prize.Jackpot = (string)e.Attribute("Jackpot") ?? string.Empty;
			prize.SpinAgain = (bool?)e.Attribute("SpinAgain") ?? false;
			return prize;
		}
	}
}
