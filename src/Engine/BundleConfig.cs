/*
 * Parses the lobby and bundle XML from a stream once, in the constructor, into read-only
 * properties. Bundle lists and lobby layouts become experiment variants that always hold at least
 * one entry, while ad throttle and watch-to-earn settings become variants of raw attribute maps
 * that may be empty. Lounges, card colours, high rollers, gifts and carousel items come from
 * optional wrapper elements, and a missing wrapper gives an empty sequence. Gifts stay private and
 * are handed out as copies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Engine.Config;

namespace Engine
{
	// The lobby and bundle config (Bundles.bytes, XML):
	// <BundleConfig Version FullLobby>
	//   <Bundles><Bundle Name LoadType Level Version Description FileName Lobby /></Bundles>
	//   <LobbyLayouts><Page><Row>Machine,Machine,Machine,Machine</Row><Row>...</Row></Page></LobbyLayouts>
	//   <VIPLounges><VIPLounge MachineName UnlockTier /></VIPLounges>
	//   <LobbyCardColors><LobbyCardColor MachineName RedPercent GreenPercent BluePercent AlphaPercent /></LobbyCardColors>
	//   <HighRollers><HighRoller Id /></HighRollers>
	//   <Gifts><Gift Id Name Count /></Gifts>
	//   <LobbyCarousel><CarouselItem CarouselPrefab CarouselType Experiment Variant MachineName FriendlyName CarouselImage /></LobbyCarousel>
	//   <AdThrottles><AdThrottle ... /></AdThrottles>
	//   <WatchToEarnConfigs><WatchToEarnConfig ... /></WatchToEarnConfigs>
	// </BundleConfig>
	// Each <Bundles> and <LobbyLayouts> element is one variant (the first is the default), as is each
	// <AdThrottle> and <WatchToEarnConfig> element (its attributes). A row lists CellsOnX cells, empty ones blank.
	public class BundleConfig
	{
		/// <summary>
		/// Gifts by Id; a later Gift with the same Id replaces an earlier one, since the
		/// constructor assigns through the indexer.
		/// </summary>
		private readonly Dictionary<string, Resource> gifts = new Dictionary<string, Resource>();
		private readonly bool fullLobby;

		public BundleConfig(Stream stream)
		{
			XElement root = XDocument.Load(stream).Root;

			// Missing root attributes fall back to version 0 and a lobby that isn't full.
			ConfigVersion = (int?)root.Attribute("Version") ?? 0;
			fullLobby = (bool?)root.Attribute("FullLobby") ?? false;

			// AtLeastOne turns an absent Bundles or LobbyLayouts element into one empty variant,
			// so Bundles and LobbyLayouts return a list, not null; each element found is one
			// variant in document order.
			BundleVariants = new ExperimentalConfig<List<BundleDescription>>(
				AtLeastOne(root.Elements("Bundles").Select(ParseBundles).ToList()));
			LobbyLayoutVariants = new ExperimentalConfig<List<LobbyLayoutConfig>>(
				AtLeastOne(root.Elements("LobbyLayouts").Select(ParseLayouts).ToList()));

			// ToList runs each query once, so these IEnumerable properties hold fixed lists; a
			// missing MachineName stays null.
			VIPLoungeConfigs = Children(root, "VIPLounges", "VIPLounge").Select(e => new VIPLoungeConfig
			{
				MachineName = (string)e.Attribute("MachineName"),
				UnlockTier = (int?)e.Attribute("UnlockTier") ?? 0
			}).ToList();

			// Each missing channel percentage defaults to 1.
			LobbyCardColors = Children(root, "LobbyCardColors", "LobbyCardColor").Select(e => new LobbyCardColor
			{
				MachineName = (string)e.Attribute("MachineName"),
				RedPercent = (float?)e.Attribute("RedPercent") ?? 1f,
				GreenPercent = (float?)e.Attribute("GreenPercent") ?? 1f,
				BluePercent = (float?)e.Attribute("BluePercent") ?? 1f,
				AlphaPercent = (float?)e.Attribute("AlphaPercent") ?? 1f
			}).ToList();

			HighRollerConfigs = Children(root, "HighRollers", "HighRoller").Select(e => new HighRollerConfig
			{
				Id = (string)e.Attribute("Id")
			}).ToList();

			foreach (XElement e in Children(root, "Gifts", "Gift"))
			{
				// A Gift without Name pays credits; without Count it is worth 0.
				gifts[(string)e.Attribute("Id")] = new Resource
				{
					Name = (string)e.Attribute("Name") ?? Resource.CreditsType,
					Count = (double?)e.Attribute("Count") ?? 0
				};
			}

			LobbyCarouselItems = Children(root, "LobbyCarousel", "CarouselItem").Select(ParseCarouselItem).ToList();

			// These lists aren't padded, so with no AdThrottle or WatchToEarnConfig elements the
			// holder's Current is null rather than an empty map.
			AdThrottleVariants = new ExperimentalConfig<Dictionary<string, string>>(
				Children(root, "AdThrottles", "AdThrottle").Select(Attributes).ToList());
			WatchToEarnConfigVariants = new ExperimentalConfig<Dictionary<string, string>>(
				Children(root, "WatchToEarnConfigs", "WatchToEarnConfig").Select(Attributes).ToList());
		}

		#region Properties

		public int ConfigVersion { get; private set; }

		public ExperimentalConfig<List<BundleDescription>> BundleVariants { get; private set; }
		public ExperimentalConfig<List<LobbyLayoutConfig>> LobbyLayoutVariants { get; private set; }
		public ExperimentalConfig<Dictionary<string, string>> AdThrottleVariants { get; private set; }
		public ExperimentalConfig<Dictionary<string, string>> WatchToEarnConfigVariants { get; private set; }

		public List<BundleDescription> Bundles
		{
			// Follows the variant set through BundleVariants.SetVariant; variant 0 until then.
			get { return BundleVariants.Current; }
		}

		public List<LobbyLayoutConfig> LobbyLayouts
		{
			get { return LobbyLayoutVariants.Current; }
		}

		public IEnumerable<VIPLoungeConfig> VIPLoungeConfigs { get; private set; }
		public IEnumerable<LobbyCardColor> LobbyCardColors { get; private set; }
		public List<HighRollerConfig> HighRollerConfigs { get; private set; }
		public List<LobbyCarouselItem> LobbyCarouselItems { get; private set; }

		#endregion

		/// <summary>A copy of the gift with this id; a gift that isn't configured is worth no credits.</summary>
		public Resource GetGift(string id)
		{
			Resource gift;
			// The null check is needed because TryGetValue throws on a null key; the new Resource
			// keeps callers from changing the stored gift.
			if (id != null && gifts.TryGetValue(id, out gift))
			{
				return new Resource { Name = gift.Name, Count = gift.Count };
			}
			return new Resource { Name = Resource.CreditsType, Count = 0 };
		}

		/// <summary>Whether every machine grants machine XP (the full lobby).</summary>
		public bool IsFullLobby()
		{
			return fullLobby;
		}

		#region Parsing

		private static List<T> AtLeastOne<T>(List<T> variants) where T : new()
		{
			if (variants.Count == 0)
			{
				variants.Add(new T());
			}
			return variants;
		}

		private static IEnumerable<XElement> Children(XElement root, string listName, string itemName)
		{
			// Only the first element named listName is read; a missing list yields no items.
			XElement list = root.Element(listName);
			return list == null ? Enumerable.Empty<XElement>() : list.Elements(itemName);
		}

		private static Dictionary<string, string> Attributes(XElement e)
		{
			// Keys are attribute local names; values stay unparsed strings.
			return e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
		}

		private static List<BundleDescription> ParseBundles(XElement bundles)
		{
			// Absent attributes give LoadType "local", Level 1, Version 0, Lobby 0 and empty text;
			// Name stays null.
			return bundles.Elements("Bundle").Select(e => new BundleDescription
			{
				Name = (string)e.Attribute("Name"),
				LoadType = (string)e.Attribute("LoadType") ?? "local",
				Level = (int?)e.Attribute("Level") ?? 1,
				Version = (int?)e.Attribute("Version") ?? 0,
				Description = (string)e.Attribute("Description") ?? string.Empty,
				FileName = (string)e.Attribute("FileName") ?? string.Empty,
				Lobby = (int?)e.Attribute("Lobby") ?? 0
			}).ToList();
		}

		private static LobbyCarouselItem ParseCarouselItem(XElement e)
		{
			// Missing or empty CarouselType means Generic; other text goes through case-sensitive
			// Enum.Parse, which throws on a name the enum lacks. Variant defaults to -1.
			string type = (string)e.Attribute("CarouselType");
			return new LobbyCarouselItem
			{
				CarouselPrefab = (string)e.Attribute("CarouselPrefab") ?? string.Empty,
				CarouselType = string.IsNullOrEmpty(type) ? CarouselType.Generic : (CarouselType)System.Enum.Parse(typeof(CarouselType), type),
				Experiment = (string)e.Attribute("Experiment") ?? string.Empty,
				Variant = (int?)e.Attribute("Variant") ?? -1,
				MachineName = (string)e.Attribute("MachineName") ?? string.Empty,
				FriendlyName = (string)e.Attribute("FriendlyName") ?? string.Empty,
				CarouselImage = (string)e.Attribute("CarouselImage") ?? string.Empty
			};
		}

		private static List<LobbyLayoutConfig> ParseLayouts(XElement layouts)
		{
			List<LobbyLayoutConfig> pages = new List<LobbyLayoutConfig>();
			foreach (XElement page in layouts.Elements("Page"))
			{
				// Prefilled empty strings leave cells blank for short rows and for rows a page
				// omits.
				string[] cells = Enumerable.Repeat(string.Empty, LobbyLayoutConfig.CellCount).ToArray();
				int y = 0;
				foreach (XElement row in page.Elements("Row"))
				{
					// A page with more than CellsOnY rows aborts the whole load.
					if (y >= LobbyLayoutConfig.CellsOnY)
					{
						throw new InvalidDataException("Lobby page " + pages.Count + " has more than " + LobbyLayoutConfig.CellsOnY + " rows");
					}

					// Names past CellsOnX are dropped. Cells are numbered row after row: the third
					// name (x 2) of the second row (y 1) lands at index 2 + CellsOnX, and Trim
					// lets "A, B" name A and B.
					string[] names = row.Value.Split(',');
					for (int x = 0; x < names.Length && x < LobbyLayoutConfig.CellsOnX; x++)
					{
						cells[x + y * LobbyLayoutConfig.CellsOnX] = names[x].Trim();
					}
					y++;
				}

				// PageIndex is the page's position in this variant, from 0, read before the page
				// is added.
				pages.Add(new LobbyLayoutConfig
				{
					PageIndex = pages.Count,
					MachineName = cells
				});
			}
			return pages;
		}

		#endregion
	}
}
