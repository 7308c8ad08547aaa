/*
 * Drives a slide-out tournament panel that switches between ladder, results, connecting and
 * cannot-connect screens and, once a tournament is loaded, refreshes its countdown, prize pool and
 * three player cards every frame. Control enters through StartTournament(string), which shows a
 * cool-down countdown, loads a running tournament stored on the user, or asks TournamentManger for
 * one with StartTournament(Tournament) and ShowCannotConnectScreen as callbacks. The ready flag
 * gates the per-frame UpdateTimerBar, which detects the end, grants rewards and requests the next
 * round. The Open state is mirrored into the user's HideTournamentLeaderboard flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;
using Holoville.HOTween;


public class TournamentWindow : MonoBehaviour
{
    public const string SCREEN_LADDER = "ladder";
    public const string SCREEN_RESULTS = "results";
    public const string SCREEN_CONNECTING = "connecting";
    public const string SCREEN_CANNOT_CONNECT = "cannot connect";
	
	public GameObject LadderScreen;
	public TournamentPlayerCard PlayerContainer1;
	public tk2dUIItem PlayerContainer1Button;
	public TournamentPlayerCard PlayerContainer2;
    public tk2dUIItem PlayerContainer2Button;
	public TournamentPlayerCard PlayerContainer3;
    public tk2dUIItem PlayerContainer3Button;
	public tk2dTextMesh TimerValue;
	public tk2dSlicedSprite TimerBlackBar;
	public tk2dSlicedSprite ProgressBar;
	public tk2dTextMesh PrizePoolValue;
	public tk2dUIItem CloseButton;
	public GameObject ResultScreen;
	public tk2dTextMesh ResultText;
	public tk2dTextMesh RankValue;
	public GameObject PrizeLabel;
	public tk2dTextMesh PrizeValue;
	public tk2dTextMesh NextValue;
	public GameObject ConnectingScreen;
	public tk2dSprite LoadingIcon;
	public tk2dUIItem CloseButton2;
	public GameObject CannotConnectScreen;
	public tk2dUIItem TryAgainButton;
	public TournamentMoreInfoWindow WindowScreen;
	public tk2dUIItem WindowScreenBG;
	
	public GameObject VerticalBar;
	public TournamentPlayerPick PlayerPick;
	/// <summary>
	/// Local positions the panel tweens between; the vertical bar moves the other way and is out of
	/// view while the panel is open.
	/// </summary>
	private Vector3 OpenPosition = new Vector3 (347.7f, 0f, 0f);
	private Vector3 ClosePosition = new Vector3 (237.4f, 0f, 0f);
	public tk2dUIItem OpenTab;
	public GameObject OpenTabOpenIcon;
	public GameObject OpenTabCloseIcon;
	public tk2dSlicedSprite BGPane;
	public tk2dTextMesh TitleText;
	/// <summary>
	/// Full duration in seconds, used as the denominator for the timer bar and for the
	/// quarter-duration colour threshold.
	/// </summary>
	private double TournamentTime;
	
	private Vector3 WindowScreenOpenPosition = new Vector3 (-222f, -129f, -30f);
	private Vector3 WindowScreenClosePosition = new Vector3 (-811.2f, -129f, -30f);
	private Vector3 DetailsScreenOpenPosition = new Vector3 (-270f, 57f, -30f);
    private Vector3 DetailsScreenClosePosition = new Vector3 (-479f, 57f, -30f);
	private Vector3 VBarOpenPosition = new Vector3 (-45.90784f, -14.09543f, 0f);
    private Vector3 VBarClosePosition = new Vector3 (-300f, -14.09543f, 0f);
	public TournamentDetailsCard DetailsCard;
	
    private DateTime TournamentStartTime;
    private DateTime TournamentEndTime;
	
	private bool Open = false;
	
	/// <summary>
	/// Name of the tournament currently shown; null until StartTournament(string) runs, and
	/// compared there to ignore repeated starts.
	/// </summary>
	private string machineName = null;
	
	/// <summary>
	/// Place from the previous ladder tick; UpdateTimerBar calls StepTournament only when the place
	/// has not changed since then.
	/// </summary>
	private int lastPlaceInTournament;
	
	/// <summary>
	/// True from StartTournament(Tournament) until that tournament ends or is reset; Update drives
	/// UpdateTimerBar only while it is set.
	/// </summary>
	private bool ready = false;

    /// <summary>
    /// Indexed by SetResults: entries 0 to 4 for the first five places, then 5, 6 and 7 for places
    /// 6 to 10, 11 to 20 and 21 to 50.
    /// </summary>
    public static string[] ResultStrings = new string[] {"Incredible!", "Superb!", "Phenomenal!", "Unbelievable!", "Amazing!", "Excellent!", "Very Good!", "Good!"};
	
	private DateTime completedTime;
	
	private TournamentPlayer localPlayer;
	
	private float LoadingIconTurnDeltaTime = 0.0f;
    /// <summary>
    /// Starts at -1 so the first step lands on 0.
    /// </summary>
    private int LoadingIconTurnCount = -1;
	private bool HasDoneLastSecondUpdate = false;
	
	/// <summary>
	/// Capped display place from the previous card update, -1 before the first; UpdatePlaceDisplay
	/// compares against it to pick the direction of the card stagger.
	/// </summary>
	private int OldRank = -1;
	
	void Start ()
	{
		OpenTab.OnClick += ToggleWindow;
		CloseButton.OnClick += ToggleWindowScreen;
		TryAgainButton.OnClick += RetryTournamentRequest;
		
		User user = UserManager.Instance.User;
		
		// Open is loaded from the hidden flag and then flipped by ToggleWindow, so a set flag ends
		// with the panel closed and a cleared one with it open, each through the animated tween.
		Open = user.HasFlag("HideTournamentLeaderboard");
		
		ToggleWindow();
	}
	
	void Update ()
	{
		if (ready) {
			UpdateTimerBar();
		} else if (!string.IsNullOrEmpty(machineName)) {
			User user = UserManager.Instance.User;
			if (GameConfig.Instance.HasTournamentConfigForMachine(machineName) && user.HasTournamentForMachine(machineName)) {
				DateTime now = DateTime.UtcNow;
				int next = (int)(user.GetTournamentForMachine(machineName).StartTime - now).TotalSeconds;
				if (next > 0) {
					NextValue.text = next.ToString();
				} else {
					StartTournament(UserManager.Instance.User.GetTournamentForMachine(machineName));
				}
			}
		}
		
		if (ConnectingScreen.activeSelf) {
			// Spins the loading icon in 30-degree steps every 0.3 s; after 12 steps the count
			// wraps to 0, completing a full turn.
			LoadingIconTurnDeltaTime += Time.deltaTime;
			
			if (LoadingIconTurnDeltaTime >= 0.3) {
				LoadingIconTurnDeltaTime = 0.0f;
				LoadingIconTurnCount++;
				
				if (LoadingIconTurnCount >= 12) {
					LoadingIconTurnCount = 0;
				}
				
				LoadingIcon.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -30.0f * LoadingIconTurnCount);
			}
		}
	}
	
	public void ToggleScreen (string screen)
	{
		// All four screens are hidden first, so an unknown name leaves none of them visible.
		LadderScreen.SetActive(false);
		ResultScreen.SetActive(false);
		ConnectingScreen.SetActive(false);
		CannotConnectScreen.SetActive(false);
		
		switch (screen) {
			case SCREEN_LADDER:
				LadderScreen.SetActive(true);
				break;
			case SCREEN_RESULTS:
				ResultScreen.SetActive(true);
				break;
			case SCREEN_CONNECTING:
				ConnectingScreen.SetActive(true);
				break;
			case SCREEN_CANNOT_CONNECT:
				CannotConnectScreen.SetActive(true);
				break;
		}
	}
	
	
	public void ToggleWindow()
	{
		if (Open) {
			CloseWindow();
		} else {
			OpenWindow();
		}
	}
	
	public void OpenWindow(bool animate = true)
	{
		Open = true;
			// Opening slides the panel in while the vertical bar slides out, clears the hide flag
			// and, if a GameLogic exists, shifts the slot machine with the "tournament" setting.
			if (animate) {
				HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localPosition", OpenPosition));
				OpenTabOpenIcon.SetActive(false);
            	OpenTabCloseIcon.SetActive(true);
				HOTween.To(VerticalBar.transform, 0.2f, new TweenParms().Prop("localPosition", VBarClosePosition));
			} else {
				OpenTabOpenIcon.SetActive(false);
            	OpenTabCloseIcon.SetActive(true);
				this.transform.localPosition = OpenPosition;
				VerticalBar.transform.localPosition = VBarClosePosition;
			}
		User user = UserManager.Instance.User;
			user.UnsetFlag("HideTournamentLeaderboard");
		
		GameLogic gameLogic = (GameLogic) FindObjectOfType( typeof( GameLogic ) );
		if (gameLogic != null) {
			gameLogic.ShiftSlotMachine("tournament", animate);
		}
	}
	
	public void CloseWindow(bool animate = true)
	{
		Open = false;
			if (animate) {
				// The tab icons and the vertical bar are restored only once the 0.5 s close tween
				// completes.
				HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localPosition", ClosePosition)
				                .OnComplete(delegate () {
					OpenTabOpenIcon.SetActive(true);
                	OpenTabCloseIcon.SetActive(false);
					HOTween.To(VerticalBar.transform, 0.5f, new TweenParms().Prop("localPosition", VBarOpenPosition));
				}));
			} else {
				OpenTabOpenIcon.SetActive(true);;
            	OpenTabCloseIcon.SetActive(false);
				this.transform.localPosition = ClosePosition;
				VerticalBar.transform.localPosition = VBarOpenPosition;
			}
		User user = UserManager.Instance.User;
			user.SetFlag("HideTournamentLeaderboard");
		
		GameLogic gameLogic = (GameLogic) FindObjectOfType( typeof( GameLogic ) );
		if (gameLogic != null) {
			gameLogic.ShiftSlotMachine("default", animate);
		}
	}
	
	public void ToggleWindowScreen()
	{
		// Opening turns the modal on and subscribes this method to the modal background click, so
		// a tap outside closes it; closing removes that subscription, keeping at most one handler
		// attached across toggles.
		UILogic uiLogic = (UILogic) FindObjectOfType( typeof( UILogic ) );
		if (WindowScreen.Open) {
			uiLogic.Modal = ModalMode.Off;
			HOTween.To(WindowScreen.transform, 0.2f, new TweenParms()
				.Prop("localPosition", WindowScreenClosePosition));
			WindowScreen.Open = false;
			uiLogic.ModalBG.GetComponent<tk2dUIItem>().OnClick -= ToggleWindowScreen;
		} else {
			uiLogic.Modal = ModalMode.Dialog;
			HOTween.To(WindowScreen.transform, 0.2f, new TweenParms()
				.Prop("localPosition", WindowScreenOpenPosition));
			WindowScreen.Open = true;
			uiLogic.ModalBG.GetComponent<tk2dUIItem>().OnClick += ToggleWindowScreen;
		}
	}
	
	public void OpenDetailsScreen(TournamentPlayer player, int rank, int points)
	{
		// Fills the details card and slides it in under the modal; the background click is wired
		// to CloseDetailsScreen, which unwires it again. WindowScreen.Open is set here and cleared
		// there.
		UILogic uiLogic = (UILogic) FindObjectOfType( typeof( UILogic ) );
        DetailsCard.SetInfo(player, rank, points);
		uiLogic.Modal = ModalMode.Dialog;
		HOTween.To(DetailsCard.transform, 0.2f, new TweenParms()
				.Prop("localPosition", DetailsScreenOpenPosition));
		WindowScreen.Open = true;
		uiLogic.ModalBG.GetComponent<tk2dUIItem>().OnClick += CloseDetailsScreen;
	}
	
	public void CloseDetailsScreen()
	{
		UILogic uiLogic = (UILogic) FindObjectOfType( typeof( UILogic ) );
		uiLogic.Modal = ModalMode.Off;
		HOTween.To(DetailsCard.transform, 0.2f, new TweenParms()
			.Prop("localPosition", DetailsScreenClosePosition));
		WindowScreen.Open = false;
		uiLogic.ModalBG.GetComponent<tk2dUIItem>().OnClick -= CloseDetailsScreen;
	}
	
	public void StartTournament(string machine)
	{
        // The name actually used comes from TournamentManger.GenerateTournamentName(), replacing
        // the value passed in.
        machine = TournamentManger.GenerateTournamentName();
		
		//This fixes a bug where StartTournament is called in Update() causing looping behaviors.
		if (machine == machineName) {
			return;
		}
		
		SetTournamentTheme(machine);
		
		ready = false;
		machineName = machine;
		// The shared ProfilePictures collection is emptied each time the tournament name changes.
		TournamentCardBase.ProfilePictures.Clear();
		User user = UserManager.Instance.User;
		
        // Without a config for this name the method returns before any screen change, so the
        // previous screen stays shown.
        if (!GameConfig.Instance.HasTournamentConfigForMachine(machineName))
        {
            return;
        }
		
		// If the manager is missing or not ready, no request is made and only the connecting
		// screen is shown.
		if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.TournamentManger!=null && PersistedLogicManager.Instance.TournamentManger.Ready) {
			localPlayer = new TournamentPlayer() { FacebookId = user.TournamentCollection.UserPlayer.FacebookId, Name = "You"};
			
			if (user.HasTournamentForMachine(machineName)) {
				// Tournament on cool down, display countdown
				if (!user.HasTournamentStarted(machineName)) {
					DateTime now = DateTime.UtcNow;
					// Seconds until start, truncated: a start 90.7 s away gives 90. Rank -1 makes
					// SetResults write only this countdown.
					int next = (int)(user.GetTournamentForMachine(machineName).StartTime - now).TotalSeconds;
					
					SetResults(-1, 0, next);
					ToggleScreen(SCREEN_RESULTS);
					
					return;
				}
				// Tournament started and active
				else if (!user.HasTournamentExpired(machineName)) {
					StartTournament(user.GetTournamentForMachine(machineName));
					
                    UpdatePlaceDisplay();
					
					return;
				}
			}
			
			// No second request is sent while one for this name is still initialising; the request
			// has no delay and calls back into StartTournament(Tournament) or the cannot-connect
			// screen.
			if (!PersistedLogicManager.Instance.TournamentManger.IsTournamentInializing(machineName)) {
				PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, 0, StartTournament, ShowCannotConnectScreen);
			}
		}
		ToggleScreen(SCREEN_CONNECTING);
		
        UpdatePlaceDisplay();
    }
	
	public void SetTournamentTheme(string machineName)
	{
	    // Only these three names change colour and title; any other name keeps what was shown
	    // before, and the title is committed either way.
	    if (machineName == "Global500")
	    {
	        BGPane.color = Color.red;
			TitleText.text = "Up to 500 Bet";
	    }
		else if (machineName ==  "Global5000")
	    {
	        BGPane.color = Color.green;
			TitleText.text = "1000-5000 Bet";
	    }
		else if (machineName ==  "Global100000")
	    {
	        BGPane.color = Color.blue;
			TitleText.text = "Over 5000 bet";
	    }
		
		TitleText.Commit();
	}
	
	public void ShowCannotConnectScreen()
	{
		ToggleScreen(SCREEN_CANNOT_CONNECT);
	}
	
	private void RetryTournamentRequest()
	{
		if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.TournamentManger != null) {
			// Retries with the current machineName and switches to the connecting screen even when
			// no request could be sent.
			PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, 0, StartTournament, ShowCannotConnectScreen);
		}
		ToggleScreen(SCREEN_CONNECTING);
	}
	
	protected void StartTournament(Tournament tournament)
	{
		User user = UserManager.Instance.User;
		
		int EntryCost = tournament.UserLevelAtTournamentStart;
		// Minimum opponent score counted by UpdatePlaceDisplay; reset to 0 so every opponent
		// counts.
		opponentMinScore = 0;
		PrizePoolValue.text = String.Format("{0:#,###0}", tournament.CurrentRewardPool);
		TournamentTime = (int) tournament.Duration.TotalSeconds;
		TournamentStartTime = tournament.StartTime;
		// The end time comes from the tournament's own start and duration, so the countdown does
		// not depend on when the window loaded.
		TournamentEndTime = TournamentStartTime + tournament.Duration;
		// StepTournament runs before the place is read, so lastPlaceInTournament reflects the
		// stepped state.
		user.StepTournament(machineName);
		lastPlaceInTournament = user.GetPlaceInTournament(machineName);
		PrizeRewardValue = tournament.CurrentRewardPool;
		// Cards are set without animation (update false), and the timer is drawn with the full
		// duration, so the black bar starts at width 0.
		UpdatePlaceDisplay(UserManager.Instance.User, tournament, false);
		UpdateTimer((int)TournamentTime, tournament.Duration);
		// Rank -1 leaves the result texts alone and resets the next-round countdown to 0.
		SetResults(-1, 0, 0);
		// Once tournament is initialized, show the player's ranking
		ToggleScreen(SCREEN_LADDER);
		// Flag tournament window to start updating now
		ready = true;
		HasDoneLastSecondUpdate = false;
	}

    public void SetResults(int rank, int prize, int next)
    {
        // Rank is zero-based; -1 means no result, and only NextValue is written.
        if (rank > -1)
        {
            // Show player's ranking
            String result = string.Empty;

            // Example: rank 12 falls in the under-20 band, showing "Very Good!" and the ordinal of
            // 13. Ranks of 50 and above leave the result text empty.
            if (rank < 5)
            {
                result = ResultStrings[rank];
            }
            else if (rank < 10)
            {
                result = ResultStrings[5];
            }
            else if (rank < 20)
            {
                result = ResultStrings[6];
            }
            else if (rank < 50)
            {
                result = ResultStrings[7];
            }

            ResultText.text = result;
            RankValue.text = (rank + 1).Ordinal();

            // If there's a prize to display...
            if (prize > 0)
            {
                PrizeValue.gameObject.SetActive(true);
                PrizeLabel.SetActive(true);
                PrizeValue.text = String.Format("{0:#,###0}", prize);
            }
            else
            {
                PrizeValue.gameObject.SetActive(false);
                PrizeLabel.SetActive(false);
            }
        }

        NextValue.text = next.ToString();
    }
	
	/// <summary>
	/// Setting the pool reformats and commits the prize text immediately, so each assignment in
	/// UpdateTimerBar refreshes the display.
	/// </summary>
	public double PrizeRewardValue
	{
		get
		{
			return _PrizeRewardValue;
		}
		set
		{
			_PrizeRewardValue = value;
			PrizePoolValue.text = Util.CreditFormat(_PrizeRewardValue, false, false, Util.DecimalFormat.NoDecimals);
			PrizePoolValue.Commit();
		}
	}

	public void UpdateTimerBar () 
	{
		DateTime now = DateTime.UtcNow;
		
		// LastUpdate is MinValue before the first tick and after a reset, so the jump check is
		// skipped then.
		if (LastUpdate != DateTime.MinValue)
		{
			// A gap of more than 30 s between ticks, in either direction, discards the stored
			// tournament and requests a fresh one with no success callback; ready is cleared so
			// ticking stops.
			if (Math.Abs((LastUpdate - now).TotalSeconds) > 30.0)
			{
				// Time calculations were off by more than 30 seconds, request a new tournament
				PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, TournamentManger.DEFAULT_DELAY, null, ShowCannotConnectScreen);
				UserManager.Instance.User.ClearTournamentForMachine(machineName);
				ToggleScreen(SCREEN_CONNECTING);
				ready = false;
				LastUpdate = DateTime.MinValue;
				return;
			}
		}
		LastUpdate = now;
		
		TimeSpan tournamentTimeLeftSpan = TournamentEndTime - now; 
		double tournamentTimeLeft = tournamentTimeLeftSpan.TotalSeconds;
		
		// UpdateTimer both redraws the timer and reports whether time is up; it runs before the
		// null checks, so the display keeps counting even without a user or tournament.
		bool time_up = UpdateTimer(tournamentTimeLeft, tournamentTimeLeftSpan);
		
		if (UserManager.Instance == null || UserManager.Instance.User == null)
		{
			return;
		}
		
		Tournament tournament = UserManager.Instance.User.GetTournamentForMachine(machineName);

		if (tournament == null || PersistedLogicManager.Instance == null || PersistedLogicManager.Instance.TournamentManger == null ) {
			return;
		}
		
		// At the end, only a tournament with HasWonOneSpin grants a reward; otherwise the stored
		// tournament is cleared and a new one is requested with the default delay.
		if (time_up) {
			// Get updated prize pool when the tournament ends for the correct display
			PrizeRewardValue = tournament.CurrentRewardPool;
		
			// Show results screen, reward player, request new tournament
			if (tournament.HasWonOneSpin) {
				int place = UserManager.Instance.User.GetPlaceInTournament(machineName);
				double reward = UserManager.Instance.User.GrantTournamentReward(machineName);
				
				PersistedLogicManager.Instance.TournamentManger.CompleteTournament(machineName, TournamentManger.DEFAULT_DELAY, null);
				
				// Place is zero-based, so the results dialog is queued only for the top three; the
				// results screen then shows the place, the reward and the default delay as the
				// countdown.
				if (place < 3) {
					UILogic uiLogic = (UILogic) FindObjectOfType( typeof( UILogic ) );
					if (uiLogic == null) {
						return;
					}
					TournamentResultsDialog dialog = uiLogic.DialogManager.CreateDialog<TournamentResultsDialog>("TournamentResults");
					if (dialog == null) {
						return;
					}
					dialog.Init(place, reward);
					uiLogic.DialogManager.Queue(dialog, false);
				}
				
				SetResults(place, (int)reward, TournamentManger.DEFAULT_DELAY);
				ToggleScreen(SCREEN_RESULTS);
			} else {
				PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, TournamentManger.DEFAULT_DELAY, null, ShowCannotConnectScreen);
				UserManager.Instance.User.ClearTournamentForMachine(machineName);
				ToggleScreen(SCREEN_CONNECTING);
			}
			
			ready = false;
		} 
		else {
			// The ladder refresh waits while any card is animating, and lastPlaceInTournament is
			// left unchanged for that frame.
			if (PlayerContainer1.Animating || PlayerContainer2.Animating || PlayerContainer3.Animating) {
				return;
			}
			
			// Update tournament ladder display
			int place = UserManager.Instance.User.GetPlaceInTournament(machineName);
			
			TimeSpan tickTime = now - LastLadderUpdateTime;
			// Refreshes when more than 10 s have passed, plus once in the final second: a tick at
			// 0.6 s left refreshes even 3 s after the last one, and HasDoneLastSecondUpdate stops
			// it from repeating.
			if (tickTime.TotalSeconds > 10 || (tournamentTimeLeft < 1 && !HasDoneLastSecondUpdate)) {
				// Get updated prize pool display information
				PrizeRewardValue = tournament.CurrentRewardPool;
				if (tournamentTimeLeft < 1) {
					HasDoneLastSecondUpdate = true;
				}
				// StepTournament is called only when the place has not changed since the previous
				// tick.
				if (place == lastPlaceInTournament)
			    {
			       UserManager.Instance.User.StepTournament(machineName);
			    }
				// Cards are redrawn only if more than 5 s have passed, so the final-second refresh
				// skips the redraw when a regular one ran just before.
				if (tickTime.TotalSeconds > 5) {
					UpdatePlaceDisplay();
				}
				LastLadderUpdateTime = now;
			}

			lastPlaceInTournament = place;
		}
	}
	public void UpdatePlaceDisplay()
	{
		// Needs a ready manager and a stored tournament for machineName; otherwise the cards are
		// left as they are.
		if(PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.TournamentManger != null && PersistedLogicManager.Instance.TournamentManger.Ready && UserManager.Instance.User.GetTournamentForMachine(machineName) != null) {
			UpdatePlaceDisplay(UserManager.Instance.User, UserManager.Instance.User.GetTournamentForMachine(machineName), true);
		}
	}
	
	private bool UpdateTimer(double totalSeconds, TimeSpan tournamentTimeLeft)
	{
		// Without the timer widgets, only the time-up result is computed.
		if (TimerBlackBar == null || TimerValue == null || ProgressBar == null)
		{
			return totalSeconds <= 0;
		}

        // The black bar grows with elapsed time over a 160-unit span: with a 600 s tournament and
        // 450 s left it is (600-450)/600*160 = 40, and negative values are clamped to 0.
        TimerBlackBar.dimensions = new Vector2((float)Math.Max((TournamentTime - totalSeconds)/TournamentTime*160.0f, 0), 45);

        bool time_up = false;
		
		if (totalSeconds <= 0) {
			TimerValue.text = "Time's Up!";
		    TimerValue.color = new Color(1f, 150f / 255f, 0f, 1f);
			ProgressBar.SetSprite("Timer-Red");
			time_up = true;
		}
		// Bands: above a quarter of the duration shows green mm:ss, above 10 s yellow m:ss, from 1
		// s red seconds only, and below 1 s time's up. For 600 s, 150 s left is already yellow.
		if (totalSeconds > TournamentTime/4) {
			TimerValue.text = String.Format("{0:00}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
			TimerValue.color = new Color(1f, 1f, 1f, 1f);
			ProgressBar.SetSprite("Timer-Green");
		}
		else if (totalSeconds > 10) {
			TimerValue.text = String.Format("{0}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
			TimerValue.color = new Color(1f, 1f, 0f, 1f);
			ProgressBar.SetSprite("Timer-Yellow");
		}
		else if (totalSeconds >= 1) {
			TimerValue.text = String.Format("{0}", tournamentTimeLeft.Seconds);
			TimerValue.color = new Color(1f, 0f, 0f, 1f);
			ProgressBar.SetSprite("Timer-Red");
		}
		else {
			TimerValue.text = "Time's Up!";
		    TimerValue.color = new Color(1f, 150f / 255f, 0f, 1f);
			ProgressBar.SetSprite("Timer-Red");
			time_up = true;
		}
		return time_up;
	}
	
	
    protected void UpdatePlaceDisplay(User user, Tournament tournament, bool update)
    {
        int place = user.GetPlaceInTournament(machineName);
        var won = tournament.HasWonOneSpin;

		// The entrant count covers opponents at or above opponentMinScore and is never below 3;
		// with fewer than 3 opponents nothing is drawn.
		int numberOfEntrantsOnTournament = Math.Max(tournament.Opponents.Count((TournamentEntrant entrant) => entrant.CurrentScore >= opponentMinScore), 3);
		if (tournament.Opponents.Count() < 3) return;

        // Calculate indices for the tournament block display
        int topIndex;
        int middleIndex;
		
		TournamentPlayerCard topPlayer;
		TournamentPlayerCard middlePlayer;
		TournamentPlayerCard bottomPlayer;
		float topRank = 0;
		float middleRank = 0;
		float bottomRank = 0;
		TournamentEntrant player1;
		TournamentEntrant player2;
		
        // With a won spin and a valid place, the user sits among the neighbours of that place. At
        // place 0 the user takes PlayerContainer1 above opponents 0 and 1; otherwise the user
        // takes PlayerContainer2 between opponents place-1 and place. Place 4 shows opponents 3
        // and 4 with indices 3 and 5.
        if (won && place > -1 && place < numberOfEntrantsOnTournament) {
		    if (place == 0) {
		        topIndex = 1;
		        middleIndex = 2;
				
				player1 = tournament.Opponents[0];
				player2 = tournament.Opponents[1];
				middlePlayer = PlayerContainer2;
				topPlayer = PlayerContainer1;
				topRank = 1;
				middleRank = 2;
			} else {
		        topIndex = place - 1;
		        middleIndex = place + 1;
				
				player1 = tournament.Opponents[place-1];
				player2 = tournament.Opponents[place];
				middlePlayer = PlayerContainer1;
				topPlayer = PlayerContainer2;
				middleRank = 1;
				topRank = 2;
			}
			bottomPlayer = PlayerContainer3;
			bottomRank = 3;
		} else {
		        // Otherwise the last two counted entrants fill containers 1 and 2 and the user
		        // goes to PlayerContainer3; with 5 entrants that is opponents 3 and 4.
		        topIndex = numberOfEntrantsOnTournament - 2;
		        middleIndex = numberOfEntrantsOnTournament - 1;
				player1 = tournament.Opponents[topIndex];
				player2 = tournament.Opponents[middleIndex];
				topPlayer = PlayerContainer3;
				bottomPlayer = PlayerContainer2;
				middlePlayer = PlayerContainer1;
				middleRank = 1;
				bottomRank = 2;
				topRank = 3;
		}
		
		// The user's displayed place is capped at the entrant count.
		int topPlace = Math.Min(place, numberOfEntrantsOnTournament);
		
		// On the first call, or when the capped place is the same or a larger number than before,
		// each rank r becomes 4-r, reversing the stagger. The rank then feeds (rank-1)*0.125 in
		// UpdateInfo, so rank 1 becomes 3 and gives 0.25.
		if (OldRank <= topPlace || OldRank == -1)
		{
			middleRank = 4 - middleRank;
			bottomRank = 4 - bottomRank;
			topRank = 4 - topRank;
		}
		
		OldRank = topPlace;
		
		VIPConfig VIPTierConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (VIPTierConfig == null)
		{
			throw new InvalidOperationException("VIPConfig not defined to show TournamentWindow");
		}

		// The level is the last tier whose requirement the points reach: the first tier i whose
		// PointRequirement exceeds the points gives i-1, and the default is the top tier. With
		// requirements 0, 100 and 500 and 250 points, the level is 1.
		int vipLevel1 = VIPTierConfig.Tiers.Length - 1;
		for (int i = 1; i < VIPTierConfig.Tiers.Length; i++)
		{
			if (player1.VIPPoints < VIPTierConfig.Tiers[i].PointRequirement)
			{
				vipLevel1 = i - 1;
				break;
			}
		}
		int vipLevel2 = VIPTierConfig.Tiers.Length - 1;
		for (int i = 1; i < VIPTierConfig.Tiers.Length; i++)
		{
			if (player2.VIPPoints < VIPTierConfig.Tiers[i].PointRequirement)
			{
				vipLevel2 = i - 1;
				break;
			}
		}
		
		// With update true the existing cards are updated using staggered offsets; with false they
		// are set directly, as on tournament start. The user's card gets the capped place only in
		// the update path.
		if (update) {
			topPlayer.UpdateInfo(localPlayer, topPlace, VIPUserEx.CalculateVIPTier(user), (int) tournament.UserCurrentScore, true, won, (topRank - 1) * (0.125f));
			middlePlayer.UpdateInfo(player1.Player, topIndex, vipLevel1, (int) player1.CurrentScore, false, true, (middleRank - 1) * (0.125f));
			bottomPlayer.UpdateInfo(player2.Player, middleIndex, vipLevel2, (int) player2.CurrentScore, false, true, (bottomRank - 1) * (0.125f));
		} else {
			topPlayer.SetInfo(localPlayer, place, VIPUserEx.CalculateVIPTier(user), (int) tournament.UserCurrentScore, true, won);
			middlePlayer.SetInfo(player1.Player, topIndex, vipLevel1, (int) player1.CurrentScore, false, true);
			bottomPlayer.SetInfo(player2.Player, middleIndex, vipLevel2, (int) player2.CurrentScore, false, true);
		}
		// The player pick always receives the uncapped place.
		PlayerPick.UpdateInfo(localPlayer, place, won);
    }
	
	public bool IsOpen()
	{
		return Open;
	}
	
	private double opponentMinScore;
	private DateTime LastUpdate;
	private System.DateTime LastLadderUpdateTime;
	
    private Tweener PrizeTween;
    private double _PrizeRewardValue;
}
