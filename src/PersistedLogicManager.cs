/*
 * Persistent singleton that announces progressive-jackpot wins for the selected machine and
 * settles tournaments on every physics step. It also collects incentive and push rewards at start,
 * on resume and when push data arrives. Filter holds the current machine name, and an empty Filter
 * turns off the jackpot toasts. CheckIncentives calls CheckPushData with false so the credit
 * sounds and the save happen once, in CheckIncentives. Instance and RequestManager stay null until
 * Awake runs.
 */
using Assets.SlotMachineLogic;
using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PersistedLogicManager : MonoBehaviour
{
	public static PersistedLogicManager Instance { get; private set; }
	public ParseRequestManager RequestManager { get; private set; }
    public TournamentManger TournamentManger { get; private set; }
       
	/// <summary>
	/// Stays false unless StartJackpotResetLogic finds at least one progressive jackpot config.
	/// </summary>
	private bool RunJackpotResetLogic = false;
	private string Filter = string.Empty;
	/// <summary>
	/// True while SetMachineFilter has set a name; an empty or null filter counts as outside any
	/// machine.
	/// </summary>
	public bool IsInMachine
	{
		get
		{
			return !string.IsNullOrEmpty(Filter);
		}
	}

	public Texture2D profilePicYou;
	public Texture2D profilePicLoading;
	/// <summary>
	/// Looked up on every access, so it follows the current scene's UILogic and is null when there
	/// is none.
	/// </summary>
	public UILogic UI { get { return FindObjectOfType<UILogic>(); } }

	void Awake()
	{
		// Keeps this object, and the request manager added to it below, alive across scene loads;
		// Instance points at the last one to wake.
		DontDestroyOnLoad(gameObject);
		Instance = this;
		RequestManager = gameObject.AddComponent<ParseRequestManager>();
		TournamentManger = new TournamentManger ();
	}

	void Start()
	{
		// Paired with the removal in OnDestroy.
		PushHandler.Instance.OnPushDataReceived += OnPushDataReceived;
		CheckIncentives();
	}

	public void StartJackpotResetLogic()
	{
		if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0)
		{
			RunJackpotResetLogic = true;
		}
	}

	public void SuspendJackpotResetLogic()
	{
		RunJackpotResetLogic = false;
	}

	void FixedUpdate()
	{
		User user = UserManager.Instance.User;

		if (RunJackpotResetLogic)
		{
			// Called every physics step while the flag is set; only entries for the current
			// machine with a nonzero value are announced.
			List<User.ResetEntry> resets = user.InitJackpotCounters();

			if (!string.IsNullOrEmpty(Filter))
			{
				foreach (User.ResetEntry entry in resets)
				{
					if (entry.MachineName != Filter) continue;
					if (entry.JackpotValue == 0) continue;

					string jackpotName = string.Empty;

					// Any other name leaves jackpotName empty, and the toast still shows.
					switch (entry.JackpotName)
					{
						case "MiniJackpot": { jackpotName = "Mini Jackpot"; break; }
						case "MajorJackpot": { jackpotName = "Major Jackpot"; break; }
						case "GrandJackpot": { jackpotName = "Grand Jackpot"; break; }
					}
					UI.ShowProgressiveToaster(new ToasterConfig()
					{
						Title = NameGenerator.GenerateName() + " just won the " + jackpotName + ": " + string.Format("{0:n0}", entry.JackpotValue) + "!"
					});
				}
			}
		}

        bool v2Tourney = UserManager.Instance.GetExperiment("TournamentsV2") == 1;
        bool tournamentRecording = UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1;

        if (tournamentRecording)
        {
            // Iterates a copied key list, not the dictionary's live keys, while tournaments are
            // completed.
            List<string> tourneyData = user.TournamentCollection.Tournaments.Keys.ToList();
            foreach(string t in tourneyData)
            {
                if (!user.HasTournamentExpired(t)) continue;
                TournamentManger.CompleteTournament(t);
            }
        }

        // Expired-tournament completion above runs even with the V2 experiment off; the reward
        // pass needs both the experiment and a ready manager.
        if (!v2Tourney) return;
        if (!TournamentManger.Ready) return;

        List<string> updatedTournaments = user.UpdateTournaments();
		foreach (string t in updatedTournaments)
		{
			if (t == Filter) continue;

            Tournament tourney = user.GetTournamentForMachine(t);

            if ( tourney == null || ! tourney.HasWonOneSpin ) 
                continue;

		    if (!UserManager.Instance.User.TournamentsDisabled)
		    {
		        int place = user.GetPlaceInTournament(t);
		        double reward = user.GrantTournamentReward(t);
                
		        // The reward is already granted; only a place below 3, such as 0, 1 or 2, also
		        // queues the results dialog.
		        if ( place < 3 )
		        {
                    UILogic ui                  = (UILogic)FindObjectOfType(typeof(UILogic));
                    TournamentResultsDialog dlg = ui.DialogManager.CreateDialog<TournamentResultsDialog>("TournamentResults");

                    dlg.Init(place, reward);
                    ui.DialogManager.Queue(dlg, false);
                }
		    }

		    // Reached even when tournaments are disabled for the user and no reward was granted.
		    this.TournamentManger.CompleteTournament(t);
		}
	}

	public void SetMachineFilter(string filter)
	{
		Filter = filter;
	}

	void OnDestroy()
	{
		PushHandler.Instance.OnPushDataReceived -= OnPushDataReceived;
	}

	public void OnPushDataReceived()
	{
		CheckPushData();
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Pausing ends the stats session; resuming starts one, logs and clears the notification
		// id, and collects rewards again.
		if (pauseStatus)
		{
			StatsManager.Instance.SessionEnd();
		}
		else
		{
			StatsManager.Instance.SessionStart();
			Debug.Log("NOTIF ID: " + ELANManager.GetNotifID());
			ELANManager.ClearNotifID();
			CheckIncentives();
		}
	}

	void OnApplicationQuit()
	{
		StatsManager.Instance.SessionEnd();
	}

	public void CheckIncentives()
	{
		List<Incentive> collectedIncentives = IncentiveManager.Instance.CollectRewards();
		IncentiveManager.Instance.RefreshIncentives();
		bool collectedCredits = false;

		// The two breaks leave both loops at the first credits reward.
		foreach (Incentive incentive in collectedIncentives)
		{
			if (incentive.Reward != null && incentive.Reward.Count > 0)
			{
				foreach (Resource res in incentive.Reward)
				{
					if (res.Name == "Credits")
					{
						collectedCredits = true;
						break;
					}
				}
				if (collectedCredits) break;
			}
		}

		if (collectedCredits)
		{
			StatsManager.Instance.QuickEvent("Incentives_ReceivedCredits");
		}

		// CheckPushData comes first so the || never skips it; false leaves the sounds and save to
		// the block below.
		collectedCredits = CheckPushData(false) || collectedCredits;

		if (collectedCredits)
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
		}

		UserManager.Instance.Save(true);
	}

	// handleRewardResults indicates that the caller expects there to be a reward and will handle the situation according to the reward being present
	// caller expecting a reward is not really sufficient to conclude that there will always be a reward to popup, (still update button icon, etc.)
	protected bool CheckPushData(bool handleRewardResults = true)
	{
		bool collectedCredits = false;

		foreach (PushData data in PushHandler.Instance.PendingPushData)
		{
			if (data.IsUserEligible(UserManager.Instance.User) && data.Reward != null)
			{
				UserManager.Instance.User.UpdateResource(data.Reward);
				UserManager.Instance.User.SetFlag("CollectedPush_" + data.ID);

				Debug.Log(string.Format("Collected {0} {1} from push data: {2}!", data.Reward.Count, data.Reward.Name, data.ID));

				StatsManager.Instance.LogEvent("pushRewardCollected", new Dictionary<string, object>
				{
					{ "pushID", data.ID },
					{ "token", PushHandler.Instance.DeviceToken },
					{ "variant", UserManager.Instance.GetExperiment("PushNotifs") }
				});

				if (data.Reward.Name == "Credits")
				{
					StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "PushNotif", data.Reward.Count);

					collectedCredits = true;
				}
			}
		}

		// With false, the caller plays the credit sounds and saves.
		if (handleRewardResults)
		{
			if (collectedCredits)
			{
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
			}

			UserManager.Instance.Save(true);
		}

		return collectedCredits;
	}
}
