// Stand-in for Parse.ParseCloud (Parse SDK, the game's server): answers the game's cloud functions from what earlier calls stored, in memory.
// The push campaigns the server's operators set up are read from the JSON file the setting MULTISPIN_PUSH_CAMPAIGNS names (none without it).
// The players and scores are kept in the JSON file the setting MULTISPIN_PARSE_DATA names, read at the first call and written after each
// change, so that starts of the game on other devices meet them ({"players": [{gameUserId, screenName, networkId_Facebook}],
// "scores": [{gameUserId, machineName, level, finalScore, finalSpend, finalSpins, runData, vipPoints}]}); in memory only without it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Parse
{
	public static class ParseCloud
	{
		private static readonly object store = new object();
		private static readonly Dictionary<string, ParseObject> playersByGameUserId = new Dictionary<string, ParseObject>();
		private static readonly List<ParseObject> scores = new List<ParseObject>();
		private static readonly string[] playerKeys = { "gameUserId", "screenName", "networkId_Facebook" };
		private static readonly string[] scoreKeys = { "machineName", "level", "finalScore", "finalSpend", "finalSpins", "runData", "vipPoints" };
		private static bool loaded;

		/// <summary>Completes on a worker thread with the function's answer, or faults with a ParseException.</summary>
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			Debug.Log("Parse: calling cloud function " + name);
			var args = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
			// Unlike the Parse SDK, which sends the call to the server and completes with its
			// reply, the answer is worked out here on a thread-pool task; the one lock makes calls
			// run one at a time, each seeing what earlier ones stored.
			return Task.Run(() =>
			{
				Dictionary<string, object> answer;
				lock (store)
				{
					// The data file is read only once per run, at the first call, so what another
					// running copy of the game writes to it later is not seen, as it would be on a
					// shared server.
					Load();
					answer = Answer(name, args);
				}
				return (T)(object)answer;
			});
		}

		private static Dictionary<string, object> Answer(string name, Dictionary<string, object> args)
		{
			switch (name)
			{
				case "createPlayer":
					ParseObject created = StorePlayer(args, true);
					Save();
					return Respond(created);
				case "updatePlayer":
					ParseObject updated = StorePlayer(args, false);
					Save();
					return Respond(updated == null ? (object)"playerNotFound" : updated);
				case "getPlayer":
					ParseObject found = FindPlayer(Text(args, "gameUserId"));
					return Respond(found == null ? (object)"playerNotFound" : new Dictionary<string, object> { { "player", found } });
				case "uploadScore":
					UploadScore(args);
					Save();
					return Respond("success");
				case "getMachineLeaderboard":
					return MachineLeaderboard(args);
				case "getPushData":
					var answer = Respond("success");
					answer["results"] = PushCampaigns();
					return answer;
				default:
					throw new ParseException("function not found");
			}
		}

		/// <summary>Each campaign of the file as a PushData object: its fields as written, objectId its id.</summary>
		private static List<object> PushCampaigns()
		{
			var campaigns = new List<object>();
			string file = Environment.GetEnvironmentVariable("MULTISPIN_PUSH_CAMPAIGNS");
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
			{
				return campaigns;
			}
			// The campaigns file is read afresh on every getPushData call, so an edit to it shows
			// at the next call.
			foreach (JObject fields in JArray.Parse(File.ReadAllText(file)))
			{
				var campaign = new ParseObject("PushData");
				foreach (JProperty field in fields.Properties())
				{
					if (field.Name == "objectId")
					{
						campaign.ObjectId = (string)field.Value;
					}
					else
					{
						campaign[field.Name] = field.Value.ToObject<object>();
					}
				}
				campaign.AssignObjectId();
				campaigns.Add(campaign);
			}
			return campaigns;
		}

		private static Dictionary<string, object> Respond(object response)
		{
			return new Dictionary<string, object> { { "response", response } };
		}

		/// <summary>Writes screenName and networkId_Facebook to the player with that gameUserId, creating it only if asked; null if missing.</summary>
		private static ParseObject StorePlayer(IDictionary<string, object> fields, bool create)
		{
			string gameUserId = Text(fields, "gameUserId");
			if (string.IsNullOrEmpty(gameUserId))
			{
				throw new ParseException("gameUserId is required");
			}
			ParseObject player = FindPlayer(gameUserId);
			if (player == null)
			{
				if (!create)
				{
					return null;
				}
				player = new ParseObject("Player");
				player.AssignObjectId();
				player["gameUserId"] = gameUserId;
				playersByGameUserId[gameUserId] = player;
			}
			player["screenName"] = Text(fields, "screenName") ?? string.Empty;
			player["networkId_Facebook"] = Text(fields, "networkId_Facebook") ?? string.Empty;
			return player;
		}

		private static ParseObject FindPlayer(string gameUserId)
		{
			ParseObject player;
			return gameUserId != null && playersByGameUserId.TryGetValue(gameUserId, out player) ? player : null;
		}

		private static void UploadScore(Dictionary<string, object> args)
		{
			var playerFields = args.ContainsKey("player") ? args["player"] as IDictionary<string, object> : null;
			if (playerFields == null)
			{
				throw new ParseException("player is required");
			}
			var entry = new ParseObject("Score");
			entry.AssignObjectId();
			entry["player"] = StorePlayer(playerFields, true);
			foreach (string key in scoreKeys)
			{
				entry[key] = args.ContainsKey(key) ? args[key] : null;
			}
			scores.Add(entry);
		}

		/// <summary>Earlier uploads for that machine by other players, nearest level first (then newest), at most queryAmount of them.</summary>
		private static Dictionary<string, object> MachineLeaderboard(Dictionary<string, object> args)
		{
			string machineName = Text(args, "machineName");
			var asker = args.ContainsKey("player") ? args["player"] as IDictionary<string, object> : null;
			string askerId = asker == null ? null : Text(asker, "gameUserId");
			double level = Number(args, "level");
			int limit = Math.Max(0, (int)Math.Ceiling(Number(args, "queryAmount")));

			var chosen = scores
				.Select((entry, index) => new { entry, index })
				.Where(s => Equals(s.entry["machineName"], machineName) && s.entry.Get<ParseObject>("player").Get<string>("gameUserId") != askerId)
				.OrderBy(s => Math.Abs(ToDouble(s.entry["level"]) - level))
				.ThenByDescending(s => s.index)
				.Take(limit)
				.Select(s => s.entry)
				.ToList();

			var opponents = new List<object>();
			double pool = 0;
			foreach (ParseObject entry in chosen)
			{
				opponents.Add(new Dictionary<string, object>
				{
					{ "player", entry["player"] },
					{ "runData", entry["runData"] },
					{ "vipPoints", entry["vipPoints"] }
				});
				pool += ToDouble(entry["finalSpend"]);
			}
			return new Dictionary<string, object> { { "opponents", opponents }, { "pool", pool } };
		}

		private static string DataFile()
		{
			return Environment.GetEnvironmentVariable("MULTISPIN_PARSE_DATA");
		}

		private static void Load()
		{
			string file = DataFile();
			if (loaded)
			{
				return;
			}
			loaded = true;
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
			{
				return;
			}
			JObject data = JObject.Parse(File.ReadAllText(file));
			foreach (JObject fields in (data["players"] as JArray ?? new JArray()))
			{
				StorePlayer(fields.ToObject<Dictionary<string, object>>(), true);
			}
			foreach (JObject fields in (data["scores"] as JArray ?? new JArray()))
			{
				var values = fields.ToObject<Dictionary<string, object>>();
				var entry = new ParseObject("Score");
				entry.AssignObjectId();
				entry["player"] = FindPlayer(Text(values, "gameUserId")) ?? StorePlayer(values, true);
				foreach (string key in scoreKeys)
				{
					entry[key] = values.ContainsKey(key) ? values[key] : null;
				}
				scores.Add(entry);
			}
		}

		private static void Save()
		{
			string file = DataFile();
			if (string.IsNullOrEmpty(file))
			{
				return;
			}
			var players = playersByGameUserId.Values.Select(player => playerKeys.ToDictionary(key => key, key => player[key])).ToList();
			var saved = scores.Select(entry =>
			{
				var fields = scoreKeys.ToDictionary(key => key, key => entry[key]);
				fields["gameUserId"] = entry.Get<ParseObject>("player")["gameUserId"];
				return fields;
			}).ToList();
			File.WriteAllText(file, JsonConvert.SerializeObject(new { players, scores = saved }, Formatting.Indented));
		}

		private static string Text(IDictionary<string, object> args, string key)
		{
			object value;
			return args.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
		}

		private static double Number(IDictionary<string, object> args, string key)
		{
			object value;
			return args.TryGetValue(key, out value) ? ToDouble(value) : 0;
		}

		private static double ToDouble(object value)
		{
			return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
	}
}
