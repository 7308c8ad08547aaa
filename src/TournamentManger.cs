/*
 * Runs per-tier leaderboard tournaments through server requests. RequestTournament fetches
 * opponents and a reward pool for the tier chosen from the user's current bet and stores the
 * Tournament on the user. CompleteTournament logs and uploads a finished run, then requests the
 * next one, and SubmitTournamentEntry sends the score recording. UpdatePlayer and GetPlayer make
 * sure a server player record exists and store it as UserPlayer, which Ready checks and the
 * requests send. tournamentsRequested holds waiting callbacks per tier, turnsBeingSent blocks
 * duplicate uploads, and userRequested blocks overlapping player requests.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Parse;
using Facebook.Unity;
using Engine;
using Engine.Impl.SlotMachineVariation;
using Assets.SlotMachineLogic;
using MiniJSON;
using System.Linq;

public class TournamentManger
{
    public const int DEFAULT_DELAY = 30;
    /// <summary>
    /// A key being present means a getMachineLeaderboard request for that tier is in flight; the
    /// list holds the success callbacks to run when it returns.
    /// </summary>
    protected Dictionary<string, List<Action<Tournament>>> tournamentsRequested = new Dictionary<string, List<Action<Tournament>>>();
    /// <summary>
    /// Tiers whose uploadScore request has not answered yet.
    /// </summary>
    protected HashSet<string> turnsBeingSent = new HashSet<string>();

	/// <summary>
	/// Set while a player lookup, update or creation runs; the request chains clear it on success
	/// and on error.
	/// </summary>
	protected bool userRequested;

	/// <summary>
	/// True once a player record has been stored as the user's UserPlayer.
	/// </summary>
	public bool Ready
	{
		get
		{
			return UserManager.Instance.User.TournamentCollection.UserPlayer != null;
		}
	}

	/// <summary>
	/// Reports whether a player request chain is still running.
	/// </summary>
	public bool InializingUser
	{
		get
		{
			return userRequested;
		}
	}

    /// <summary>
    /// Maps a tier name to its bet cap; any unknown name falls back to 500.
    /// </summary>
    public static double GetCurrentTournamentMaxBet(string machineName)
    {
        switch (machineName)
        {
            case "Global500" :
                return 500;
            case "Global5000" :
                return 5000;
            case "Global100000" :
                return 100000;
            default :
                return 500;
        }
    }

    /// <summary>
    /// Picks the tier from the current bet: 500 or less gives Global500, 501 to 5000 gives
    /// Global5000, and more gives Global100000, matching the caps above.
    /// </summary>
    public static string GenerateTournamentName()
    {
        string combineString = string.Empty;
        var betAmount = UserManager.Instance.User.BetAmount;
        if (betAmount <= 500)
        {
            combineString = "500";
        } 
        else if (betAmount <= 5000)
        {
            combineString = "5000";
        } 
        else
        {
            combineString = "100000";
        }

        return "Global" + combineString;
    }

    public bool IsTournamentInializing(string machineName)
    {
        // The argument is replaced by the tier from the current bet, so this checks for a pending
        // request per tier, whatever machine is passed.
        machineName = GenerateTournamentName();
        return this.tournamentsRequested.ContainsKey(machineName);
    }

    public bool IsTournamentRunning()
    {
        return UserManager.Instance.User.HasTournamentStarted(GenerateTournamentName());
    }

    /// <summary>
    /// Requests a new tournament for the current bet tier, starting delay seconds from now. If that
    /// tier already has a request pending, success is added to its waiters and nothing is sent. If
    /// the tier has no tournament config, it returns without calling success or error.
    /// </summary>
    public void RequestTournament(string machineName, int delay = 0, Action<Tournament> success = null, Action error = null)
    {
        machineName = GenerateTournamentName();

        var user = UserManager.Instance.User;

        var config = GameConfig.Instance.GetTournamentConfigForMachine(machineName);

        if (config == null || tournamentsRequested.ContainsKey(machineName))
        {
            if (tournamentsRequested.ContainsKey(machineName))
            {
                tournamentsRequested[machineName].Add(success);
            }
            return;
        }

        int queryLevel = Math.Max(user.Level.LevelNum, 1); //Don't query by 0 level user.

        double maxBetAmount = GetCurrentTournamentMaxBet(machineName);

        // The target score scales the tier cap down by level: e.g. tier 5000, level 10 and scalar
        // 2 give 5000 / 10 * 2 = 1000.
        double queryAmount = (maxBetAmount / queryLevel) * config.TargetScoreScalar;

        // Registering the waiter list before sending is what makes later calls for this tier join
        // this request instead of sending another.
        this.tournamentsRequested[machineName] = new List<Action<Tournament>>(){ success };

        var requestManager = PersistedLogicManager.Instance.RequestManager;
        if (requestManager == null)
        {
            // nothing can ask the server now: the next request asks again
            tournamentsRequested.Remove(machineName);
            if (error != null)
            {
                error();
            }
            return;
        }

        // This reads UserPlayer's fields, so a player record must already be stored (see Ready).
        var player = user.TournamentCollection.UserPlayer;

        Dictionary<string, object> playerObj = new Dictionary<string, object>()
        {
            {
                "screenName", player.Name
            },
            {
                "networkId_Facebook", player.FacebookId
            },
            {
                "gameUserId", player.GameId
            }
        };

        // The start time is taken when the request is sent, not when it returns.
        var startTime = DateTime.UtcNow + TimeSpan.FromSeconds(delay);

        requestManager.SendRequest("getMachineLeaderboard", new Dictionary<string, object>
            {
                {
                    "player", playerObj
                },
                { 
                    "machineName",  machineName
                },
                { 
                    "level",  queryLevel
                },
                { 
                    "queryAmount",  queryAmount
                },
                { 
                    "duration",  config.Time
                }
            },
            (result) =>
            {
                // Duration is looked up again from the config when the response arrives and read
                // as seconds.
                var t = new Tournament
                {
                    UserCurrentScore = 0,
                    UserSpinCount = 0,
                    UserTotalBet = 0,
                    HasWonOneSpin = false,
                    UserRecording = new List<TournamentDataPoint>(),
                    Duration = TimeSpan.FromSeconds(GameConfig.Instance.GetTournamentConfigForMachine(machineName).Time),
                    StartTime = startTime,
                    UserLevelAtTournamentStart = queryLevel,
                    Opponents = ParseOpponents(result["opponents"] as List<object>),
                    TotalRewardPool = Convert.ToDouble(result["pool"])
                };

                // No usable opponents counts as failure: the pending entry is removed, so any
                // success callbacks that joined it are never called.
                if (t.Opponents == null || t.Opponents.Count == 0)
                {
                    tournamentsRequested.Remove(machineName);
                    if (error != null)
                    {
                        error();
                    }
                    return;
                }

                user.SetTournamentForMachine(machineName, t);
                // If the entry is already gone, the tournament is kept but no callbacks run.
                if (!tournamentsRequested.ContainsKey(machineName))
                {
                    return;
                }
                // Every waiter, including callers that joined while the request was pending, gets
                // the tournament as stored on the user.
                foreach (var callback in tournamentsRequested[machineName])
                {
                    if (callback != null)
                    {
                        callback(user.GetTournamentForMachine(machineName));
                    }
                }
                tournamentsRequested.Remove(machineName);
            }, 
            (e) =>
            {
                Debug.LogError(e.ToString());
                // Failure drops the whole waiter list; only this call's own error callback runs.
                if (tournamentsRequested.ContainsKey(machineName))
                {
                    tournamentsRequested.Remove(machineName);
                }
                if (error != null)
                {
                    error();
                }
            },
           machineName
        );
    }

    /// <summary>
    /// Null input yields null, which the response handler treats as failure; entries that fail to
    /// parse are skipped, so the list may also come back empty.
    /// </summary>
    protected List<TournamentEntrant> ParseOpponents (List<object> opponentObjects)
    {
        if (opponentObjects == null)
        {
            return null;
        }

        var entrants = new List<TournamentEntrant>();

        foreach (var o in opponentObjects)
        {
            var entrant = ParseOpponent(o as IEnumerable<KeyValuePair<string, object>>);
            if (entrant == null)
            {
                continue;
            }
            entrants.Add(entrant);
        }

        return entrants;
    }

    /// <summary>
    /// Reads only the player, runData and vipPoints keys. An entry with no valid recording, or with
    /// no player key at all, is dropped. A player key whose value is not a ParseObject gets a
    /// generated name instead.
    /// </summary>
    protected TournamentEntrant ParseOpponent(IEnumerable<KeyValuePair<string, object>> opponentData)
    {
        if (opponentData == null)
        {
            return null;
        }

        var entrant = new TournamentEntrant()
        {
            CurrentScore = 0,
            VIPPoints = 0,
        };

        foreach (var t in opponentData)
        {
            switch(t.Key)
            {
                case "player" :
                    entrant.Player = ParsePlayer(t.Value as ParseObject);
                break;
                case "runData" :
                    entrant.Recording = ParseRecording(t.Value as string);
                break;
                case "vipPoints" :
                    entrant.VIPPoints = (t.Value == null) ? 0 : Convert.ToDouble(t.Value);
                break;
            }
        }

        if (entrant.Player == null || entrant.Recording == null)
        {
            return null;
        }

        return entrant;
    }

    /// <summary>
    /// Turns a JSON array of objects with time, start and end into data points, with time read as
    /// seconds. A single element that is not an object makes the whole recording null, which drops
    /// that opponent.
    /// </summary>
    private static List<TournamentDataPoint> ParseRecording(string json)
    {
        if (json == null)
        {
            return null;
        }
        var result = MiniJSON.Json.Deserialize(json) as List<object>;
        if (result == null)
        {
            return null;
        }

        var ret = new List<TournamentDataPoint>();

        foreach (var o in result)
        {
            var dict = o as Dictionary<string, object>;
            if (dict == null)
            {
                return null;
            }
            var timeInt = Util.FloatFromObject(dict["time"]);
            var startScore = Util.FloatFromObject(dict["start"]);
            var endScore = Util.FloatFromObject(dict["end"]);
            var timeStamp = TimeSpan.FromSeconds(timeInt);
            ret.Add(new TournamentDataPoint {Time = timeStamp, StartScore = startScore, EndScore = endScore});
        }

        return ret;
    }

    /// <summary>
    /// A missing record gives a player with only a generated name and no GameId, which
    /// SubmitTournamentStats then does not count as a real player. An absent screenName or Facebook
    /// ID becomes an empty string.
    /// </summary>
    private static TournamentPlayer ParsePlayer (ParseObject playerData)
    {
        if (playerData == null)
        {
            var randomPlayer = new TournamentPlayer {
                Name = NameGenerator.GenerateName(),
            };


            return randomPlayer;
        }

        var player = new TournamentPlayer
        {
            Name = playerData.ContainsKey("screenName") ? playerData.Get<string>("screenName") : string.Empty,
            FacebookId = playerData.ContainsKey("networkId_Facebook") ? playerData.Get<string>("networkId_Facebook") : string.Empty,
            GameId = playerData.Get<string>("gameUserId"),
        };

        // An opponent carrying the user's own ID is only logged, and it is still returned.
        if (player.GameId == UserManager.Instance.User.UserID)
        {
            Debug.LogError("Filtering failed!!!");
        }

        return player;
    }

	/// <summary>
	/// Sends the user's player record to the server. Runs only when the TournamentRecordingEnabled
	/// experiment is 1 and no player request is in flight. A Facebook user who is not logged in is
	/// skipped. A logged-in user is named from Facebook, and anyone else gets a generated name and
	/// an empty Facebook ID.
	/// </summary>
	public void UpdatePlayer()
	{
        var v2 = ((UserManager.Instance.GetExperiment("TournamentsV2") == 1) ? true : false);
        var enable = ((UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1) ? true : false);
        if (!enable)
        {
            return;
        }
        if (userRequested)
        {
            return;
        }
        userRequested = true;
        var user = UserManager.Instance.User;
        if (user.IsFBUser || FB.IsLoggedIn)
        {
            if (!FB.IsLoggedIn)
            {
                userRequested = false;
                return;
            }
            GetFacebookUserName((name) =>
            {
                // The Facebook ID is read from the current access token when the name arrives.
                this.UpdatePlayerInner(name, AccessToken.CurrentAccessToken.UserId, user);
            });
        }
        else
        {   
            //Generate random name
            var genName = NameGenerator.GenerateName();
            this.UpdatePlayerInner(genName, string.Empty, user);
        }
	}

    /// <summary>
    /// Tries updatePlayer first and falls back to createPlayer with the same fields when the server
    /// answers playerNotFound. UserPlayer is set only after one of them succeeds.
    /// </summary>
    private void UpdatePlayerInner(string screenName, string fbId, User user)
    {
        var player = new TournamentPlayer
        {
            Name = screenName,
            FacebookId = fbId,
            GameId = user.UserID,
        };
        var requestObject = new Dictionary<string,object>()
        {
            {
                "screenName", player.Name
            },
            {
                "networkId_Facebook", player.FacebookId
            },
            {
                "gameUserId", player.GameId
            }
        };
        var requestManager = PersistedLogicManager.Instance.RequestManager;
        if (requestManager == null)
        {
            userRequested = false;
            return;
        }
        requestManager.SendRequest("updatePlayer", requestObject,
            (updateResult) =>
            {
                var response = updateResult["response"] as string;
                if (response != null && response == "playerNotFound")
                {
                    requestManager.SendRequest("createPlayer", requestObject, (createResult) =>
                    {
                        user.TournamentCollection.UserPlayer = player;
                        userRequested = false;
                    }, (e) =>
                    {
                        userRequested = false;
                    }
                    , string.Empty);
                } else {
                    user.TournamentCollection.UserPlayer = player;
                    userRequested = false;
                }
            },
            (error) =>
            {
                userRequested = false;
            },
            string.Empty);
    }

	/// <summary>
	/// Looks up the user's player record by game ID and stores it. When the server answers
	/// playerNotFound, a record is created, named as in UpdatePlayer. The experiment and in-flight
	/// guards are the same as there.
	/// </summary>
	public void GetPlayer()
	{
        var v2 = ((UserManager.Instance.GetExperiment("TournamentsV2") == 1) ? true : false);
        var enable = ((UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1) ? true : false);
        if (!enable)
        {
            return;
        }
        if (userRequested)
        {
            return;
        }
        userRequested = true;
        var user = UserManager.Instance.User;
        var requestManager = PersistedLogicManager.Instance.RequestManager;
        if (requestManager == null)
        {
            userRequested = false;
            return;
        }
		requestManager.SendRequest("getPlayer",
			new Dictionary<string,object>()
			{
				{
					"gameUserId", user.UserID
				}
			},
            (result) =>
            {
                var response = result["response"] as string;
                if (response != null && response == "playerNotFound")
                {
                    if (user.IsFBUser || FB.IsLoggedIn)
                    {
                        if (!FB.IsLoggedIn)
                        {
                            userRequested = false;
                            return;
                        }
                        GetFacebookUserName((name) =>
                        {
                            this.CreatePlayerInner(name, AccessToken.CurrentAccessToken.UserId, user, requestManager);
                        });
                    }
                    else
                    {   
                        //Generate random name
                        var genName = NameGenerator.GenerateName();
                        this.CreatePlayerInner(genName, string.Empty, user, requestManager);
                    }
                } else {
                    // Any other answer is read as a map holding a ParseObject under player; if
                    // either is missing nothing is stored, but the flag is still cleared.
                    var resultFromRequest = result["response"] as Dictionary<string, object>;
                    if (resultFromRequest != null)
                    {
                        var playerResult = resultFromRequest["player"] as ParseObject;
                        if (playerResult != null)
                        {
                            user.TournamentCollection.UserPlayer = new TournamentPlayer
                            {
                                Name = playerResult.ContainsKey("screenName") ? playerResult.Get<string>("screenName") : string.Empty,
                                FacebookId = playerResult.ContainsKey("networkId_Facebook") ? playerResult.Get<string>("networkId_Facebook") : string.Empty,
                                GameId = playerResult.Get<string>("gameUserId"),
                            };
                        }
                    }
                    userRequested = false;
                }
            }, 
            (error) =>
            {
                userRequested = false;
            },
			string.Empty);
	}

    /// <summary>
    /// Creates the server record and, on success, stores the same player locally; the in-flight
    /// flag is cleared either way.
    /// </summary>
    private void CreatePlayerInner(string screenName, string fbId, User user, ParseRequestManager requestManager)
    {
        var player = new TournamentPlayer
        {
            Name = screenName,
            FacebookId = fbId,
            GameId = user.UserID,
        };

        requestManager.SendRequest("createPlayer",
            new Dictionary<string, object>()
            {
                {
                    "screenName", player.Name
                },
                {
                    "networkId_Facebook", player.FacebookId
                },
                {
                    "gameUserId", player.GameId
                }
            },
            (createResult) =>
            {
                user.TournamentCollection.UserPlayer = player;
                userRequested = false;
            }, (e) =>
            {
                userRequested = false;
            }
            , string.Empty);
    }

    /// <summary>
    /// Builds a display name from the first name, the last initial and a period, e.g. Jane and Doe
    /// give 'Jane D.'. A missing first or last name is replaced from NameGenerator, the last name
    /// in full rather than as an initial. An API error or empty result gives a fully generated
    /// name. When not logged in, onSuccess is never called.
    /// </summary>
    public void GetFacebookUserName(Action<string> onSuccess)
    {
        if (FB.IsLoggedIn)
        {
            FB.API("me?fields=first_name,last_name", HttpMethod.GET, result =>
            {
                if (string.IsNullOrEmpty(result.Error))
                {
                    var dict = result.ResultDictionary;
                    if (dict == null)
                    {
                        onSuccess(NameGenerator.GenerateName());
                        return;
                    }
                    string firstName = dict["first_name"] as string;
                    string lastName = dict["last_name"] as string;
                    lastName = string.IsNullOrEmpty(lastName) ? NameGenerator.GenerateLast() : lastName.Substring(0, 1);
                    if (string.IsNullOrEmpty(firstName))
                    {
                        firstName = NameGenerator.GenerateFirst();
                    }
                    onSuccess(firstName + " " + lastName + ".");
                } else {
                    onSuccess(NameGenerator.GenerateName());
                }
            });
        }
    }

    /// <summary>
    /// Finishes the user's run on machineName. Only a run that won at least one spin and has a
    /// positive score is counted, logged and uploaded. The next tournament is then requested unless
    /// one is already pending for the tier, with callback as its success handler.
    /// </summary>
    public void CompleteTournament(string machineName, int delay = 0, Action<Tournament> callback = null)
    {
        var user = UserManager.Instance.User;

        if (user == null)
        {
            return;
        }

        var tournament = user.GetTournamentForMachine(machineName);

        if (tournament == null)
        {
            return;
        }
        
        if (tournament.HasWonOneSpin && tournament.UserCurrentScore > 0)
        {
            user.CompleteTurn(machineName);
            SubmitTournamentStats(machineName, user);
            SubmitTournamentEntry(machineName);
        }

        if (!IsTournamentInializing(machineName))
        {
            RequestTournament(machineName, delay, callback);
        }

        // Clearing comes last because SubmitTournamentStats and SubmitTournamentEntry both read
        // the stored tournament.
        user.ClearTournamentForMachine(machineName);
    }

    /// <summary>
    /// Logs a tournament stats event: 1-based place, total bet, the largest bet at the starting
    /// level, spins, final score, pool size, real player count and tournaments played. Any missing
    /// dependency, tournament or bet list ends it without logging.
    /// </summary>
    public static void SubmitTournamentStats(string machineName, User user)
    {
        if (user == null || GameConfig.Instance == null || StatsManager.Instance == null)
        {
            return;
        }

        var tournament = user.GetTournamentForMachine(machineName);
        if (tournament == null)
        {
            return;
        }

        var place = user.GetPlaceInTournament(machineName);

        var totalBet = tournament.UserTotalBet;

        var levelAtStart = tournament.UserLevelAtTournamentStart;
        var betsForLevel = GameConfig.Instance.GetBetsForLevel(levelAtStart);

        if (betsForLevel == null)
        {
            return;
        }

        // The last entry of the level's bet list is taken as that level's max bet.
        var lastBet = betsForLevel.Last();

        if (lastBet == null)
        {
            return;
        }

        var maxBet = lastBet.BetAmount;

        var spins = tournament.UserSpinCount;

        var finalScore = tournament.UserCurrentScore;

        // Opponents without a GameId, such as those ParsePlayer generates, are not counted as real
        // players.
        var realPlayers = tournament.Opponents.Count(entrant => !string.IsNullOrEmpty(entrant.Player.GameId));

        var tournamentCount = user.TournamentCollection.TournamentsPlayed;

        StatsManager.Instance.LogEvent(
            "tournament",
            new Dictionary<string, object>
            {
                {
                    "place", place + 1
                },
                {
                    "total_bet", totalBet
                },
                {
                    "max_bet_at_level", maxBet
                },
                {
                    "spins", spins
                },
                {
                    "machine", machineName
                },
                {
                    "total_credits_won", finalScore
                },
                {
                    "pool_size", tournament.TotalRewardPool
                },
                {
                    "real_players", realPlayers
                },
                {
                    "tournament_count", tournamentCount
                }
            }
        );
    }

    /// <summary>
    /// Uploads the user's score and recording for the current bet tier, not the given machine.
    /// Nothing is sent when the player has no Facebook ID, when BetMultiplierUI is 1, or when there
    /// is no tournament or recording. With TournamentRecordingEnabled at 1, nothing is sent while
    /// an upload for that tier is still running.
    /// </summary>
    public void SubmitTournamentEntry(string machineName)
    {
        machineName = GenerateTournamentName();

        if (UserManager.Instance == null || UserManager.Instance.User == null || PersistedLogicManager.Instance == null || PersistedLogicManager.Instance.RequestManager == null)
        {
            return;
        }

        var user = UserManager.Instance.User;
        var requestManager = PersistedLogicManager.Instance.RequestManager;

        var v2Enabled = UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1;
        if (v2Enabled && turnsBeingSent.Contains(machineName))
        {
            return;
        }

        var player = user.TournamentCollection.UserPlayer;

        if (string.IsNullOrEmpty(player.FacebookId))
        {
            return;
        }

        // Experiment Handling.
        var multiplierExp = UserManager.Instance.GetExperiment("BetMultiplierUI");
        if (multiplierExp == 1)
        {
            return;
        }

        var tournament = user.GetTournamentForMachine(machineName);

        if (tournament == null)
        {
            return;
        }

        // Each exit after this point removes the mark again: the empty-recording return and both
        // request handlers.
        turnsBeingSent.Add(machineName);

        // Times are cut to whole seconds and scores rounded up, e.g. 12.7 s with scores 99.2 and
        // 150.01 is sent as 12, 100 and 151.
        var list = tournament.UserRecording.Select(tournamentDataPoint => new Dictionary<string, object>{
            { "time", (int)tournamentDataPoint.Time.TotalSeconds },
            { "start", (int)Math.Ceiling(tournamentDataPoint.StartScore) },
            { "end", (int)Math.Ceiling(tournamentDataPoint.EndScore) }
        }).ToList();

        if (list.Count == 0)
        {
            turnsBeingSent.Remove(machineName);
            return;
        }

        var serialized = Json.Serialize(list);

        var playerObj = new Dictionary<string, object>
        {
            {
                "screenName", player.Name
            },
            {
                "networkId_Facebook", player.FacebookId
            },
            {
                "gameUserId", player.GameId
            }
        };

        requestManager.SendRequest("uploadScore",
            new Dictionary<string,object>()
            {
                {
                    "player", playerObj
                },
                {
                    "machineName", machineName
                },
                {
                    "level", user.Level.LevelNum
                },
                {
                    "finalScore", tournament.UserCurrentScore
                },
                {
                    "finalSpend", tournament.UserTotalBet
                },
                {
                    "finalSpins", tournament.UserSpinCount
                },
                {
                    "runData", serialized
                },
                {
                    "vipPoints", user.GetVIPPoints()
                }
            }, (result) =>
            {
                turnsBeingSent.Remove(machineName);
            },
            (e) =>
            {
                turnsBeingSent.Remove(machineName);
            },
            machineName
        );
    }

}
