using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// A promotion of another game of the studio, shown in a lobby or dialog placement
	/// </summary>
	public class CrossPromotion
	{
		/// <summary>Time limit of a promotion that has none: a hundred years, in minutes</summary>
		public const double NoTimeLimit = 60.0 * 24 * 365 * 100;

		public string ID;

		/// <summary>Where the promotion shows ("Lobby", ...)</summary>
		public string Placement;

		public string ImageURL;
		public string ClassicDialogURL;
		public string ClassicOocURL;
		public string ClassicLobbyURL;
		public string CarouselImageURL;

		/// <summary>Store link; [CAMPAIGN], [ADGROUP] and [CREATIVE] are filled in on click</summary>
		public string LinkURL;

		/// <summary>App prefix of the promoted game; a game never promotes itself</summary>
		public string GameCode;

		/// <summary>Clicks after which the promotion is no longer shown</summary>
		public int ClickLimit;

		/// <summary>Minutes after the first view during which the promotion is shown</summary>
		public double TimeLimit;

		/// <summary>Lower is shown first</summary>
		public int Priority;

		/// <summary>Share among promotions of the same priority</summary>
		public float Weight;

		/// <summary>App prefix, app type or "payer" the player must match; "!x" excludes</summary>
		public List<string> Filters;

		/// <summary>"Name_variant" experiments the player must be in</summary>
		public List<string> Experiments;

		public CrossPromotion()
		{
			ClickLimit = int.MaxValue;
			TimeLimit = NoTimeLimit;
			Weight = 1f;
			Filters = new List<string>();
			Experiments = new List<string>();
		}

		public CrossPromotion(Dictionary<string, object> config) : this()
		{
			ID = GetString(config, "ID");
			Placement = GetString(config, "Placement");
			ImageURL = GetString(config, "ImageURL");
			ClassicDialogURL = GetString(config, "ClassicDialogURL");
			ClassicOocURL = GetString(config, "ClassicOocURL");
			ClassicLobbyURL = GetString(config, "ClassicLobbyURL");
			CarouselImageURL = GetString(config, "CarouselImageURL");
			LinkURL = GetString(config, "LinkURL");
			GameCode = GetString(config, "GameCode");

			ClickLimit = config.ContainsKey("ClickLimit") ? Convert.ToInt32(config["ClickLimit"]) : int.MaxValue;
			TimeLimit = config.ContainsKey("TimeLimit") ? Convert.ToDouble(config["TimeLimit"]) : NoTimeLimit;
			Priority = config.ContainsKey("Priority") ? Convert.ToInt32(config["Priority"]) : 0;
			Weight = config.ContainsKey("Weight") ? Convert.ToSingle(config["Weight"]) : 1f;

			Filters = GetStrings(config, "Filters");
			Experiments = GetStrings(config, "Experiments");
		}

		private static string GetString(Dictionary<string, object> config, string key)
		{
			object value;
			return config.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : string.Empty;
		}

		private static List<string> GetStrings(Dictionary<string, object> config, string key)
		{
			object value;
			if (!config.TryGetValue(key, out value) || !(value is List<object>))
			{
				return new List<string>();
			}

			return ((List<object>)value).Select(v => Convert.ToString(v)).Where(v => !string.IsNullOrEmpty(v)).ToList();
		}
	}
}
