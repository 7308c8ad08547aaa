/*
 * Drives the slot-machine HUD: credit, bet and win readouts, the spin button look, the bet buttons
 * and tooltip, the progressive jackpot panel and toasters, the high-roller and machine-level
 * panels, the sale button and the timed-challenge progress bar. Start calls Init, which wires the
 * tk2d buttons to the scene's UILogic and subscribes to ChallengeManager events that OnDestroy
 * later removes. Credits, Win, Bet, ChallengeProgress and ChallengeGlowAlpha are properties whose
 * setters redraw their displays, so HOTween tweens animate the HUD just by driving those
 * properties by name. The challenge bar state (goal, captured bar size, running fade tween, last
 * completion time) is shared between UpdateChallengeUI and OnChallengeProgress.
 */
#region Using

using System;
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using System.Collections.Generic;
using System.Linq;
using Parse;

#endregion

/// <summary>
/// Manages MachineUI UI
/// </summary>
public abstract class BaseMachineSpecificUI : MonoBehaviour
{
	/// <summary>
	/// The only state strings SetSpinButtonState acts on; any other value hides all three spin
	/// labels and leaves the button art unchanged.
	/// </summary>
	public const string SPIN_BUTTON_STATE_DEFAULT = "default";
	public const string SPIN_BUTTON_STATE_FREESPIN = "freespin";
	public const string SPIN_BUTTON_STATE_AUTOSPIN = "autospin";
    #region Events

    /// <summary>
    /// Raised with no arguments when DoubleOrNothingButton is clicked; the handler checks for
    /// subscribers first, so having none is harmless.
    /// </summary>
    public event Action OnDoubleOrNothing;

    #endregion

    #region Public Interface

    public tk2dUIItem DoubleOrNothingButton;
    
    public tk2dUIItem WatchToEarnButton;
    
    public tk2dTextMesh CreditDisplay;
    public tk2dTextMesh BetDisplay;
    public tk2dTextMesh WinDisplay;

    public tk2dSprite MachineHUD;

    #region High Roller Mode asset
    public tk2dUIItem AchievementButton;
    public tk2dTextMesh FireText;
    public tk2dTextMesh WaterText;
    public tk2dTextMesh LightningText;
    public GameObject AchievementUI;
    public GameObject MachineLevelUIHolder;
    public DooberEmitter MachineCreditEmitter;
    public LevelUI LevelUI;
    public LevelUI MachineLevelPlayerXPUI;
    public MachineLevelUI MachineLevelUI;
    #endregion

    public DooberEmitter SpinDooberEmitter;
    #region Progressives

    public tk2dTextMesh MiniJackpot;
    public tk2dTextMesh MajorJackpot;
    public tk2dTextMesh GrandJackpot;
    public GameObject ProgressiveUI;
    
    public GameObject GreenProgressiveToaster;
    public GameObject RedProgressiveToaster;
    public tk2dTextMesh RedProgressiveToasterBetText;
    public bool IsProgessiveEnabled;
    public Color MiniJackpotColor;
    public Color MajorJackpotColor;
    public Color GrandJackpotColor;

    #endregion

    #region Spin Button stuff
    /// <summary>
    /// These four spin-button references are not serialized, so they must be assigned at runtime
    /// before SetSpinButtonState or HideFreeSpinCount runs, which use them without null checks.
    /// </summary>
    [NonSerialized]
    public tk2dSlicedSprite SpinButtonArt;

    [NonSerialized]
    public tk2dTextMesh FreeSpinButtonText;

    [NonSerialized]
    public GameObject SpinTextObject;

    [NonSerialized]
    public GameObject AutoSpinTextObject;

    #endregion

    #region Hourly Sale HUD stuff
    public tk2dUIItem SaleHUDButton;
    public tk2dTextMesh SaleHUDButtonText;
    #endregion

    public tk2dUIItem BetAddButton;
    public tk2dUIItem BetSubtractButton;
    public tk2dUIItem AddCreditesButton;
    public tk2dUIItem MenuButton;
    public tk2dUIItem SpinButton;
    public tk2dTextMesh MessageText;

    #region Challenge HUD stuff
    public tk2dUIItem ChallengeUI;
    public GameObject ChallengeProgressBar;
    public tk2dTextMesh ChallengeProgressPercent;
    public tk2dTextMesh ChallengeIneligibleText;
    public tk2dSlicedSprite ChallengeProgressSprite;
    public tk2dSlicedSprite ChallengeProgressGlow;
    /// <summary>
    /// Full-width size of the progress sprite, captured once in Init; an x of zero means it was
    /// never captured, and the ChallengeProgress setter then leaves the bar sprites untouched.
    /// </summary>
    protected Vector2 ChallengeProgressBarDimensions;
    /// <summary>
    /// Target value the progress is divided by; UpdateChallengeUI sets it before setting
    /// ChallengeProgress, and a zero goal makes the bar read 0%.
    /// </summary>
    protected double ChallengeGoal;

    /// <summary>
    /// Driven by HOTween through the property name "ChallengeGlowAlpha", so renaming it breaks the
    /// glow tweens; the glow is tinted white with this alpha.
    /// </summary>
    public float ChallengeGlowAlpha
    {
        get { return challengeGlowAlpha; }
        set 
        { 
            challengeGlowAlpha = value;
            if (ChallengeProgressGlow != null)
            {
                ChallengeProgressGlow.color = new Color(1, 1, 1, value);
            }
        }
    }
    private float challengeGlowAlpha;

    /// <summary>
    /// Also tweened by name through "ChallengeProgress". Example: goal 1000, progress 250 and a
    /// captured bar width of 400 give a 0.25 ratio, a 100-wide bar and glow, and the text "25%".
    /// The percentage is floored, so 0.999 shows 99%.
    /// </summary>
    public double ChallengeProgress
    {
        get { return challengeProgress; }
        set 
        { 
            challengeProgress = value;
            float relProgress = 0;
            if (ChallengeGoal != 0)
            {
                relProgress = (float)(challengeProgress / ChallengeGoal);
            }
            // ChallengeProgressSprite is only touched when dimensions were captured, which Init
            // does only when the sprite exists.
            if (ChallengeProgressBarDimensions.x > 0)
            {
                ChallengeProgressSprite.dimensions = new Vector2(ChallengeProgressBarDimensions.x * relProgress, ChallengeProgressBarDimensions.y);
                if (ChallengeProgressGlow != null)
                {
                    ChallengeProgressGlow.dimensions = new Vector2(ChallengeProgressBarDimensions.x * relProgress, ChallengeProgressBarDimensions.y);
                }
            }
            if (ChallengeProgressPercent != null)
            {
                ChallengeProgressPercent.text = string.Format("{0:N0}%", Math.Floor(relProgress * 100));
                ChallengeProgressPercent.Commit();
            }
        }
    }
    private double challengeProgress;

    /// <summary>
    /// Holds the glow fade-out tween that runs after a bar growth; OnChallengeProgress checks it to
    /// decide whether to interrupt, and both tween completions null it.
    /// </summary>
    protected Tweener existingChallengeBarGrow;
    #endregion

    #region Bet button tooltips
    public AudioClip[] BetButtonSounds;
    public BetTooltip BetTooltipPrefab;

    /// <summary>
    /// Created from BetTooltipPrefab in Init and destroyed in OnDestroy; stays null when no prefab
    /// is assigned, and every tooltip method checks for that.
    /// </summary>
    public BetTooltip BetTooltipInstance
    {
        get;
        private set;
    }
    #endregion

    #endregion

    #region Fields
    /// <summary>
    /// Time the last bar growth finished, in UTC; starting at MinValue makes the first elapsed-time
    /// check see a very large gap.
    /// </summary>
    protected DateTime lastUpdateCompleted = DateTime.MinValue;

    /// <summary>
    /// Scene UILogic found in Init; the button handlers and dialog queueing all go through it.
    /// </summary>
    protected UILogic UI;

    /// <summary>
    /// Set by EnableMachineLevelUI; when true, UpdateExp drives MachineLevelPlayerXPUI instead of
    /// LevelUI.
    /// </summary>
    protected bool ShowMachineLevelUI = false;
    #endregion

    /// <summary>
    /// Are we doing the credit ticking animation
    /// </summary>
    protected Tweener CreditTween = null;

    /// <summary>
    /// Are we doing the win ticking animation
    /// </summary>
    protected Sequence WinTween = null;

    #region Unity

    /// <summary>
    /// Start Unity Method
    /// </summary>
    private void Start()
    {
        // Connects up the buttons with the right functions
        Init();
    }

    #endregion

    #region Public Methods
  
    /// <summary>
    /// Set initial progressives state.
    /// </summary>
    public void InitProgressives(string machineName)
    {
        // Non-progressive machines hide the jackpot panel; progressive ones fill in the jackpot
        // amounts first and then show it.
        IsProgessiveEnabled = GameLogic.IsMachineProgressive(machineName);

        if (IsProgessiveEnabled)
        {
            UpdateProgressiveUI(machineName);
			ShowProgressiveUI();
        }
        else
        {
			HideProgressiveUI();
        }
    }

    /// <summary>
    /// Returns what type of machine this is
    /// </summary>
    public virtual string GetType()
    {
        // The base returns an empty string; derived classes may override it to report their
        // machine type.
        return string.Empty;
    }

    /// <summary>
    /// Start Unity Method
    /// </summary>
    public virtual void Init()
    {
        // Get the UI handler
        UI = (UILogic)FindObjectOfType(typeof(UILogic));

        // Connects up the buttons with the right functions
        BetAddButton.OnUp += UI.UIAddBet;
        // UI, BetAddButton, BetSubtractButton and MenuButton are used without null checks here, so
        // a UILogic must be in the scene and these three buttons assigned; the other buttons are
        // optional.
        BetSubtractButton.OnUp += UI.UISubBet;

        if (AddCreditesButton != null)
        {
            AddCreditesButton.OnUp += UI.UIShowPurchaseDialog;
        }

        MenuButton.OnUp += UI.UIMenu;

		if (SpinButton != null)
		{
			// The spin button reports press and release separately, so UILogic can tell a tap from
			// a hold.
			SpinButton.OnDown += UI.UISpin_Down;
			SpinButton.OnUp += UI.UISpin_Up;
		}

        if (DoubleOrNothingButton != null)
        {
            DoubleOrNothingButton.OnClick += DoubleOrNothingButton_OnClick;
        }

        if (SaleHUDButton != null)
        {
            SaleHUDButton.OnClick += UI.UIShowPurchaseDialog;
        }

        if (WatchToEarnButton != null)
        {
            WatchToEarnButton.OnClick += WatchToEarnButton_OnClick;
        }

        if (ChallengeUI != null)
        {
            ChallengeUI.OnClick += ChallengeUI_OnClick;
        }

		if (BetTooltipPrefab != null)
		{
			// The tooltip is parented to this object's parent, not to this object, which is why
			// OnDestroy destroys it explicitly; it starts hidden.
			BetTooltipInstance = Instantiate(BetTooltipPrefab) as BetTooltip;
            BetTooltipInstance.gameObject.SetActive(false);
            BetTooltipInstance.transform.parent = this.transform.parent;
		}

        // Records the inspector jackpot colors before anything can turn them red, so
        // SetProgressiveUIColored can restore them.
        CheckJackpotColors();
		InitSaleButton();

        // ChallengeManager is a singleton that outlives this HUD; these handlers must be removed
        // in OnDestroy, as they are, or the manager would keep calling into a destroyed component.
        ChallengeManager.Instance.OnChallengeProgress += OnChallengeProgress;
        ChallengeManager.Instance.OnChallengeCompleted += OnChallengeCompleted;
        ChallengeManager.Instance.OnChallengeRedeemed += OnChallengeRedeemed;

        if (ChallengeProgressSprite != null)
        {
            // Must run before UpdateChallengeUI below, because that call sets ChallengeProgress,
            // whose setter sizes the bar from these dimensions.
            ChallengeProgressBarDimensions = ChallengeProgressSprite.dimensions;
        }

        UpdateChallengeUI();
    }

    /// <summary>
    /// Shows the challenge panel only for an active, uncompleted challenge that targets this
    /// machine, then fills in either the progress bar or the minimum-bet message. It is called from
    /// Init, whenever Bet changes and when a challenge is redeemed, so a new bet can flip the panel
    /// between the two modes.
    /// </summary>
    private void UpdateChallengeUI()
    {
        if (UI != null && ChallengeUI != null)
        {
            var gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
            // Used as the machine name when no GameLogic or machine config is loaded; otherwise
            // the current machine's config name is used.
            string machineName = "SentinelPlaceholder";
            if (gameLogic != null 
                && gameLogic.CurrentSlotMachine != null 
                && gameLogic.CurrentSlotMachine.Config != null)
            {
                machineName = gameLogic.CurrentSlotMachine.Config.Name;
            }

            Engine.User user = UserManager.Instance.User;
            var challengeManager = ChallengeManager.Instance;
            var challenge = challengeManager.ActiveChallenge;

            // A challenge applies when its TargetMachines list is empty, contains "All", or
            // contains the current machine name; with no active challenge the result is false.
            bool isCorrectMachine = challenge != null ? 
                (challenge.TargetMachines.Length == 0 || 
                    Array.IndexOf(challenge.TargetMachines, "All") != -1 || 
                    Array.IndexOf(challenge.TargetMachines, machineName) != -1)
                : false;

            bool visible = challenge != null && !challengeManager.IsCompleted(challenge) && isCorrectMachine;
            // SetActive is only called when visibility actually changes.
            if (ChallengeUI.gameObject.activeSelf != visible)
            {
                ChallengeUI.gameObject.SetActive(visible);
            }
            if (visible)
            {
                // The goal must be set before ChallengeProgress below, since that setter divides
                // by it.
                ChallengeGoal = challengeManager.CalculateGoal(user, challenge);
                // Update progress
                if (challengeManager.IsProgressEligible(user, challenge))
                {
                    if (ChallengeProgressGlow != null)
                    {
                        // The glow starts fully transparent; OnChallengeProgress fades it in
                        // during a growth.
                        ChallengeGlowAlpha = 0;
                        ChallengeProgressGlow.gameObject.SetActive(true);
                    }
                    ChallengeProgressBar.SetActive(true);
                    ChallengeProgressPercent.gameObject.SetActive(true);
                    ChallengeProgress = challengeManager.GetProgress(user, challenge);
                    ChallengeIneligibleText.gameObject.SetActive(false);                
                }
                else
                {
                    ChallengeProgressBar.SetActive(false);
                    ChallengeProgressPercent.gameObject.SetActive(false);
                    ChallengeIneligibleText.gameObject.SetActive(true);
                    // Bet too low: the bar and percentage are hidden and the required minimum bet
                    // is shown, formatted with thousands separators and no decimals.
                    ChallengeIneligibleText.text = string.Format("A MINIMUM BET OF {0:N0} IS REQUIRED FOR THE TIMED CHALLENGE", challengeManager.CalculateMinBet(user, challenge));
                }
                // Show mini-dialog the first time this challenge is shown
                if (!user.HasFlag("ChallengeDialogSeen_" + challenge.Key))
                {
                    // The dialog is queued whenever the user lacks the flag for this challenge
                    // key; this method does not set that flag itself.
                    var dlg = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false) as TimedChallengeDialog;
                    dlg.Init(challenge, machineName);
                }
            }
        }
    }

    /// <summary>
    /// Animates the bar after a progress change: 1 second after the call, the glow fades in over
    /// 0.2 seconds while the bar grows over 1 second to newProgress through the ChallengeProgress
    /// setter. When the growth completes, the completion time is stored and a 0.5-second fade-out
    /// starts, held in existingChallengeBarGrow so a later call can kill it.
    /// </summary>
    private void OnChallengeProgress(Challenge ch, double prevProgress, double newProgress)
    {
        if (existingChallengeBarGrow != null)
        {
            // a glow fade is still running: leave it alone if the last update completed at least 2 seconds ago
            TimeSpan challengeDelay = DateTime.UtcNow - lastUpdateCompleted;
            double timeOut = 2.0;
            // With a fade-out still running, a call arriving 2 seconds or more after the last
            // completion returns without animating; a sooner call kills the fade-out and starts a
            // new growth.
            if (challengeDelay.TotalSeconds >= timeOut)
            {
                return;
            }
            HOTween.Kill(existingChallengeBarGrow); //// kill previous tween to make the final animation work
            existingChallengeBarGrow = null;
        }
       
        // Fade a glow in over existing bar
        HOTween.To(this, 0.2f, new TweenParms().Delay(1.0f).Prop("ChallengeGlowAlpha", 1.0f));
        // Animate growth of bar
        HOTween.To(this, 1.0f, new TweenParms()
            .Delay(1.0f)
            .Prop("ChallengeProgress", new PlugDouble(newProgress))
            .OnComplete(() =>
                {
                    // The completed growth tween is not stored; existingChallengeBarGrow is
                    // reassigned to the fade-out, whose own completion clears it again.
                    existingChallengeBarGrow = null;
                    lastUpdateCompleted = DateTime.UtcNow;
                    // Fade glow out once growth is complete
                    
                    existingChallengeBarGrow = HOTween.To(this, 0.5f, new TweenParms()
                        .Prop("ChallengeGlowAlpha", 0.0f)
                        .OnComplete(() => existingChallengeBarGrow = null)
                        );
                })
        );
    }

    private void OnChallengeCompleted(Challenge ch)
    {
        // Completion reuses the progress animation with the full goal as the target, so the bar
        // grows to 100%.
        OnChallengeProgress(ch, 0, ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, ch));
    }

    private void OnChallengeRedeemed(Challenge ch)
    {
        // A redeemed challenge counts as completed, so the refresh hides the panel unless another
        // challenge is active for this machine.
        UpdateChallengeUI();
    }

    private void ChallengeUI_OnClick()
    {
        if (ChallengeManager.Instance.ActiveChallenge != null)
        {
            // The same machine-name lookup as UpdateChallengeUI; the dialog opens for any active
            // challenge, without the target-machine check.
            var gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
            string machineName = "SentinelPlaceholder";
            if (gameLogic != null
                && gameLogic.CurrentSlotMachine != null
                && gameLogic.CurrentSlotMachine.Config != null)
            {
                machineName = gameLogic.CurrentSlotMachine.Config.Name;
            }
            var dlg = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false) as TimedChallengeDialog;
            dlg.Init(ChallengeManager.Instance.ActiveChallenge, machineName);
        }
    }

    private void DoubleOrNothingButton_OnClick()
    {
        if (OnDoubleOrNothing != null)
        {
            OnDoubleOrNothing();
        }
    }

    private void WatchToEarnButton_OnClick()
    {
        // The dialog is created, initialised and then queued, in that order, so it is set up
        // before it can be displayed.
        WatchToEarnDialog ad = UI.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");

        ad.Init("megabet", true);

        UI.DialogManager.Queue(ad, false);

        // Hides the button once used; ToggleWatchToEarn only acts while an ad is available.
        ToggleWatchToEarn(false);
    }

    /// <summary>
    /// Sets the control, and local buttons to the state
    /// </summary>
    /// <param name="state"></param>
    public virtual void SetSpinButtonState(string state, string freeSpinText = "")
    {
        // All three labels are hidden first, so each case only has to show its own one.
        AutoSpinTextObject.SetActive(false);
        FreeSpinButtonText.gameObject.SetActive(false);
        SpinTextObject.SetActive(false);

        switch (state)
        {
            case (SPIN_BUTTON_STATE_DEFAULT):
                SpinButtonArt.SetSprite("ui_button_no_chrome_green");

                SpinTextObject.SetActive(true);
                // Back in the default state, the screen may sleep again after the 60-second
                // ReenableSleep delay.
                StartReenableSleep();
                break;
            case (SPIN_BUTTON_STATE_FREESPIN):
                SpinButtonArt.SetSprite("ui_button_no_chrome_blue");

                FreeSpinButtonText.gameObject.SetActive(true);
                FreeSpinButtonText.text = freeSpinText;
                FreeSpinButtonText.Commit();

                CancelReenableSleep();

                // Free spins and autospin run without taps, so the screen is kept awake and any
                // pending sleep restore is cancelled first.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;
            case (SPIN_BUTTON_STATE_AUTOSPIN):
                SpinButtonArt.SetSprite("ui_button_no_chrome_yellow");

                AutoSpinTextObject.SetActive(true);

                CancelReenableSleep();

                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;
        }
    }

	public virtual void SetHighRollerUIState(bool enabled)
	{
		// Does nothing when no AchievementUI is assigned; otherwise it swaps the achievement panel
		// with the level bar and picks the matching reel background sprite.
		if (AchievementUI)
		{
			if (enabled)
			{
				AchievementUI.gameObject.SetActive(true);
                LevelUI.gameObject.SetActive(false);
                // update the screen sprite
                MachineHUD.SetSprite("ui_highroller_reel_bg");
            }
			else
			{
				AchievementUI.gameObject.SetActive(false);
                LevelUI.gameObject.SetActive(true);
                // update the screen sprite
                MachineHUD.SetSprite("ui_reel_bg");
            }
		}
	}

	public void InitSaleButton()
	{
		// Formats the discount as a whole percentage, so 0.25 reads as 25 percent.
		Sale sale = SaleManager.Instance.ActiveSale;
        if (sale != null && SaleHUDButtonText != null)
        {
            SaleHUDButtonText.text = string.Format("{0:p0}", sale.PercentageDiscount);
        }

        var creditPackages = PlatformConstants.PurchaseManager.GetPackagesForPage<CreditPackage>("MainPage", 6);

        // The button only shows when a sale is active and at least one fetched credit package is
        // marked as a sale.
        bool visible = SaleManager.Instance.ActiveSale != null && creditPackages.Exists(package => package.IsSale);

        if (SaleHUDButton == null)
        {
            return;
        }

        SaleHUDButton.gameObject.SetActive(visible);

        if (gameObject.activeInHierarchy)
        {
            // Coroutines can only start on an active object; this loop polls once per second and
            // hides the button when the sale ends, but never shows it again.
            StartCoroutine(SaleHUDButtonCheckCoroutine());
        }
	}

    private IEnumerator SaleHUDButtonCheckCoroutine() 
    {
        while (true)
        {
            if (SaleManager.Instance.ActiveSale == null)
            {
                SaleHUDButton.gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(1);
        }
    }

	public void SetBetButtonStates(bool enabled)
	{
        //newUI asset need to hide the buttons
        if (enabled)
        {
            BetAddButton.gameObject.SetActive(true);
            BetSubtractButton.gameObject.SetActive(true);
        }
        else
        {
            BetAddButton.gameObject.SetActive(false);
            BetSubtractButton.gameObject.SetActive(false);
        }
	}

	public virtual void UpdateBetButton( bool canIncrease, bool canDecrease )
	{
        // Each bet button's appearance depends on whether it has a sliced sprite child: with one,
        // the sprite turns blue when the change is allowed and gray when not; without one, the
        // button is shown or hidden instead.
        tk2dSlicedSprite increaseBetButtonSprite = BetAddButton.GetComponentInChildren<tk2dSlicedSprite>();
        tk2dSlicedSprite decreasetBetButtonSprite = BetSubtractButton.GetComponentInChildren<tk2dSlicedSprite>();

        if (increaseBetButtonSprite != null)
        {
            increaseBetButtonSprite.SetSprite(canIncrease ? "ui_button_no_chrome_blue" : "ui_button_no_chrome_gray");
        }
        else
        {
            BetAddButton.gameObject.SetActive(canIncrease);        
        }
        
		if (decreasetBetButtonSprite != null)
		{
            decreasetBetButtonSprite.SetSprite(canDecrease ? "ui_button_no_chrome_blue" : "ui_button_no_chrome_gray");
		}
		else
		{
			BetSubtractButton.gameObject.SetActive(canDecrease);    
		}
	}

	#region High Roller Mode
	public void UpdateAchievementResources(Engine.User User)
	{
		// Each text shows the count of the user's resource with that name; all three text fields
		// must be assigned.
		FireText.text = User.GetResource("Fire").Count.ToString();
		WaterText.text = User.GetResource("Water").Count.ToString();
		LightningText.text = User.GetResource("Lightning").Count.ToString();
	}
	#endregion

    /// <summary>
    /// Update the Exp bar
    /// </summary>
    /// <param name="value">value to update to</param>
    /// <param name="instant">true if you dont want the animation</param>
    public void UpdateExp(double value, bool instant = false, float delay = 1.0f)
    {
        // LevelUI by default, or the player XP bar inside the machine-level panel once
        // EnableMachineLevelUI has run.
        LevelUI level = LevelUI;

        if(ShowMachineLevelUI)
        {
            level = MachineLevelPlayerXPUI;
        }

        if(instant)
        {
            level.Exp = value;
        }
        else
        {
            level.StartAnimation(value, delay);
        }
    }

    /// <summary>
    /// Update the Machine Exp bar
    /// </summary>
    /// <param name="value">value to update to</param>
    /// <param name="instant">true if you dont want the animation</param>
    public void UpdateMachineExp(double value, bool instant = false)
    {
        // Skipped when the machine-level panel is missing or not shown, so callers need no checks
        // of their own.
        if (MachineLevelUI == null || !MachineLevelUI.gameObject.activeInHierarchy)
        {
            return;
        }

        if (instant)
        {
            MachineLevelUI.Exp = value;
        }
        else
        {
            MachineLevelUI.StartAnimation(value, 1f);
        }
    }

    #region Amount Updaters
    /// <summary>
    /// Update the credits bar
    /// </summary>
    /// <param name="value">value to update to</param>
    /// <param name="instant">true if you dont want the animation</param>
    public void UpdateCredits(double value, bool instant = false, bool UseBetAmount = false)
    {
        // Any running credit tween is stopped where it stands, so the next step measures from the
        // value currently shown.
        if (CreditTween != null)
        {
            CreditTween.Kill();
            CreditTween = null;
        }

        // Difference between the target and the shown credits; positive means a gain.
        double creditDelta = value - Credits;

        if (UseBetAmount || instant)
        {
            // In this branch the tween is speed based: the bet amount is used as credits per
            // second, so a gain counts up at roughly one bet per second.
            double betAmount = UserManager.Instance.User.BetAmount;

            double delta = creditDelta / betAmount;

            // Caps the count-up at about 10 seconds. Example: a 500 gain at a bet of 20 is 25
            // bets, so the speed becomes 50 per second and takes 10 seconds; at a bet of 100 it
            // stays 100 per second and takes 5 seconds.
            if (delta > 10)
            {
                betAmount = creditDelta / 10;
            }

            // Losses and instant updates are applied directly, with no animation.
            if (value < Credits || instant)
            {
                Credits = value;
            }
            else
            {
                CreditTween = HOTween.To(this, (float)betAmount, new TweenParms()
                    .Prop("Credits", new PlugDouble(value))
                    .SpeedBased());
            }
        }
        else
        {
            // Duration in seconds grows with the gain and is capped at 10. Example: a 120,000 gain
            // gives 5 + 2 = 7 seconds; a 600,000 gain gives 15, capped to 10.
            double delta = (5 + creditDelta / 60000);
            if (delta > 10)
                delta = 10;

            CreditTween = HOTween.To(this, (float)delta, new TweenParms()
                .Prop("Credits", new PlugDouble(value))
                .Ease(EaseType.Linear));
        }
    }

    /// <summary>
    /// Update the win bar
    /// </summary>
    /// <param name="value">value to update to</param>
    /// <param name="instant">true if you dont want the animation</param>
    public virtual void UpdateWin(double value, bool delta = false, bool instant = false)
    {
        // The previous pulse is killed where it stands; the stored reference is replaced only if a
        // new pulse is created below.
        if (WinTween != null)
        {
            WinTween.Kill();
        }

        if (!delta)
        {
            Win = value;
        }
        else
        {
            // With delta true the value is added to the current win instead of replacing it; both
            // paths go through the Win setter, which redraws the text.
            Win += value;
        }

		// Punch the display
        if (Win != 0)
        {
	        // Pulses the win display to 1.2 scale and back to 1 over 0.15 seconds each; a zero win
	        // gets no pulse.
	        WinTween = new Sequence();
	
	        WinTween.Append(HOTween.To(WinDisplay.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.Linear)));
	        WinTween.Append(HOTween.To(WinDisplay.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.Linear)));
	
	        WinTween.Play();
        }
    }

    public virtual void FlashWin()
    {
        // A running pulse is finished first, so the display ends at its normal scale before the
        // new sequence starts.
        if (WinTween != null)
        {
            WinTween.Complete();
            WinTween.Kill();
        }

        if (Win != 0)
        {
            WinTween = new Sequence();
            // Keeps the win visible for one second, then clears it to zero through the Win setter.
            WinTween.AppendInterval(1f);
            WinTween.AppendCallback(() => { Win = 0; });
            WinTween.Play();
        }
    }
    #endregion

    #region Text Updaters

    public virtual void UpdateCreditText(double credits)
    {
        // Very large totals use a smaller text scale: 10,000,000 or more sets scale 5, anything
        // less restores 6; the scale is only changed when it differs from the target.
        CreditDisplay.text = Util.CreditFormat(credits, false, false, Util.DecimalFormat.NoDecimals);

        if (credits >= 10000000)
        {
            if (CreditDisplay.scale.x > 5)
            {
                CreditDisplay.scale = new Vector3(5, 5, 5);
            }
        }
        else if (credits < 10000000)
        {
            if (CreditDisplay.scale.x < 6)
            {
                CreditDisplay.scale = new Vector3(6, 6, 6);
            }
        }
        
        CreditDisplay.Commit();
    }

    public virtual void UpdateWinText(double win)
    {
        // Same scale rule as the credit text, but the win may keep decimals.
        WinDisplay.text = Util.CreditFormat(win, false, false, Util.DecimalFormat.OptionalDecimals);

        if (win >= 10000000)
        {
            if (WinDisplay.scale.x > 5)
            {
                WinDisplay.scale = new Vector3(5, 5, 5);
            }
        }
        else if (win < 10000000)
        {
            if (WinDisplay.scale.x < 6)
            {
                WinDisplay.scale = new Vector3(6, 6, 6);
            }
        }

        WinDisplay.Commit();
    }

    public virtual void UpdateBetText(double bet)
    {
        // Here the scale follows the formatted text: more than five characters sets scale 5, five
        // or fewer restores 6.
        string betString = Util.CreditFormat(bet, true, true, Util.DecimalFormat.OptionalDecimals);

        if (betString.Length > 5)
        {
            if (BetDisplay.scale.x > 5)
            {
                BetDisplay.scale = new Vector3(5, 5, 5);
            }
        }
        else if (betString.Length <= 5)
        {
            if (BetDisplay.scale.x < 6)
            {
                BetDisplay.scale = new Vector3(6, 6, 6);
            }
        }

        BetDisplay.text = betString;
        BetDisplay.Commit();
    }
    #endregion

    #region Getter/Setters
    /// <summary>
    /// HOTween drives this property by name as "Credits", so each tween step rewrites the credit
    /// text.
    /// </summary>
    public double Credits
    {
        get
        {
            return credits;
        }

        set
        {
            credits = value;
            
            UpdateCreditText(credits);
        }
    }
    private double credits;

    /// <summary>
    /// Setting Win always redraws the win text; FlashWin's callback clears it this way.
    /// </summary>
    public double Win
    {
        get
        {
            return win;
        }

        set
        {
            win = value;

            UpdateWinText(win);
        }
    }
    private double win;
    /// <summary>
    /// Redraws the win text from the stored value without changing it.
    /// </summary>
    public void FinalizeWin()
    {
        UpdateWinText(win);
    }

    public double Bet
    {
        get
        {
            return bet;
        }

        set
        {
            bet = value;

            UpdateBetText(value);

            // A bet change updates the challenge manager and then refreshes the panel, which can
            // switch between progress and minimum-bet views.
            ChallengeManager.Instance.SetBet(bet);
            UpdateChallengeUI();
        }
    }
    private double bet;
    #endregion
    #endregion

    #region UI Touch Functions
    #endregion

    #region Public Functions

    public void ClearForSpin()
    {
        // Running credit and win tweens are jumped to their end values, so the displays show final
        // numbers when a new spin starts; the bet tooltip is hidden too.
        if (CreditTween != null && !CreditTween.isComplete)
        {
            CreditTween.Complete();
        }

        if (WinTween != null && !WinTween.isComplete)
        {
            WinTween.Complete();
        }

        HideBetReminder();
    }

    public void ToggleDoubleOrNothing(bool visible)
    {
        if (DoubleOrNothingButton != null)
        {
            DoubleOrNothingButton.gameObject.SetActive(visible);
        }
    }

    public void ToggleWatchToEarn(bool visible)
    {
        // Only changes visibility while an ad is available; with no ad, the button keeps its
        // current state.
        if (AdManager.Instance.IncentAdManager.HasAd && WatchToEarnButton != null)
        {
		    WatchToEarnButton.gameObject.SetActive(visible);
        }
    }

    #region Machine LevelUI
    public virtual void EnableMachineLevelUI(int rarity)
    {
        // Machines without a machine-level panel ignore this call.
        if (MachineLevelUIHolder == null)
        {
            return;
        }
        MachineLevelUI.Rarity = rarity;
        // Switches UpdateExp over to the machine-level XP bar and swaps the HUD to the high-roller
        // reel background.
        ShowMachineLevelUI = true;
        MachineLevelUIHolder.SetActive(true);
        LevelUI.gameObject.SetActive(false);
    
        //update the screen sprite
        MachineHUD.SetSprite("ui_highroller_reel_bg");
    }
    #endregion
    #endregion

    #region Tool Tips
    public void HideBetReminder()
    {
        if (BetTooltipInstance != null)
        {
            BetTooltipInstance.Hide();
		}
    }

    public void ShowBetReminder(bool showLevelRequirement = false, double bet = 0)
    {
        // If this feature is turned off from the backend, return early
        if (!Engine.GameConfig.Instance.ManagedGameConfig.ShowDiamondTooltip)
        {
            return;
        }

        // Falls back to "None" as the machine name when no machine config is loaded; it is only
        // used to look up the experience multiplier.
        if (BetTooltipInstance != null)
        {
            var gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
            string machineName = "None";
            if (gameLogic != null
                && gameLogic.CurrentSlotMachine != null
                && gameLogic.CurrentSlotMachine.Config != null)
            {
                machineName = gameLogic.CurrentSlotMachine.Config.Name;
            }

            if (showLevelRequirement)
            {
                int nextLevel = Engine.GameConfig.Instance.GetLevelForNextBetIncrease(UserManager.Instance.User.Level.LevelNum);
                // A positive next level means a later level raises the bet limit, so the tooltip
                // names that level; otherwise it shows the experience yield of the given bet with
                // this machine's multiplier.
                if (nextLevel > 0)
                {
                    BetTooltipInstance.ShowLevel(nextLevel, SymbolViewPool.Instance.ExpValue);
                }
                else
                {
                    // Can't increase any further. Show the diamond yield
                    double expYield = UserManager.Instance.User.GetExpRewardForSpin(bet, UserManager.Instance.GetExpMultiplier(machineName));
                    BetTooltipInstance.ShowDiamonds(expYield);
                }
            }
            else
            {
                double expYield = UserManager.Instance.User.GetExpRewardForSpin(bet, UserManager.Instance.GetExpMultiplier(machineName));
                BetTooltipInstance.ShowDiamonds(expYield);
            }
        }
    }
	
	public void SetSpinButtonArt(string name)
	{
		SpinButtonArt.SetSprite(name);
	}
	
	public void HideFreeSpinCount(bool autospinning = false)
	{
		// Restores the default or autospin look; the free-spin label is then hidden again, which
		// SetSpinButtonState already did.
		if (autospinning)
		{	
			SetSpinButtonState(SPIN_BUTTON_STATE_AUTOSPIN, string.Empty);
		}
		else
		{
			SetSpinButtonState(SPIN_BUTTON_STATE_DEFAULT, string.Empty);
		}

		if (FreeSpinButtonText != null)
		{
			FreeSpinButtonText.gameObject.SetActive(false);
		}
	}

    public void CancelReenableSleep()
    {
        if (gameObject.activeSelf)
        {
            // The coroutine is started and stopped by its string name, since StopCoroutine with a
            // string only stops coroutines started with the same string overload; keep both calls
            // in that form.
            StopCoroutine("ReenableSleep");
        }
    }

    public void StartReenableSleep()
    {
        if (gameObject.activeSelf)
        {
            // Stopping first restarts the 60-second wait rather than running two restores at once.
            StopCoroutine("ReenableSleep");
            StartCoroutine("ReenableSleep");
        }
    }

    private IEnumerator ReenableSleep()
	{
        // After 60 seconds, the screen goes back to the system sleep setting.
        yield return new WaitForSeconds(60);

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        yield return null;
    }
	
    #endregion

    /// <summary>
    /// Emit exp Doopers
    /// </summary>
    /// <param name="count">amount to spawn</param>
    public void SpinExp(int count)
    {
        StartCoroutine(DelayedDooberSpray(count));
    }

    private IEnumerator DelayedDooberSpray(int count)
    {
        // Emission waits for the end of two frames after the call before spraying.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        SpinDooberEmitter.Emit(count, 0.2f, Rect.MinMaxRect(-50, 100, 50, 40));

        yield return null;
    }

    #region Progressive UI
	/// <summary>
	/// Display messages in the special message display UI
	/// </summary>
	public virtual void ShowMessage(string text)
	{
		// Logs an error and returns when MessageText is unassigned, rather than throwing.
		if (MessageText == null)
		{
			Debug.LogError("Unable to show message in UI. MessageText not wired in MachineSpecificUI");
			return;
		}
		MessageText.text = text;
	}

    public virtual void ShowProgressiveUI()
    {
        if (ProgressiveUI == null)
        {
            return;
        }

        // Showing still respects the progressive flag, so a non-progressive machine keeps the
        // panel hidden.
        if (IsProgessiveEnabled)
        {
            ProgressiveUI.SetActive(true);
        }
        else
        {
            ProgressiveUI.SetActive(false);
        }
    }

    public virtual void HideProgressiveUI()
    {
        if (ProgressiveUI == null)
        {
            return;
        }

        ProgressiveUI.SetActive(false);
    }

	/// <summary>
	/// Updates the progressives amount.
	/// </summary>
    public void UpdateProgressiveUI(string machineName)
    {
        // Each jackpot amount falls back to 0 when the user has none stored, and is shown with
        // thousands separators; unassigned text fields are skipped.
        var user = UserManager.Instance.User;

        if (MiniJackpot != null)
        {
            MiniJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "MiniJackpot", 0));
        }

        if (MajorJackpot != null)
        {
            MajorJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "MajorJackpot", 0));
        }

        if (GrandJackpot != null)
        {
            GrandJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "GrandJackpot", 0));
        }
    }

    public void SetProgressiveUIRed()
    {
        if (IsProgessiveEnabled)
        {
            // Captures the original colors before they are overwritten with red, so
            // SetProgressiveUIColored can restore them later.
            CheckJackpotColors();

            if (MiniJackpot != null)
            {
                MiniJackpot.color = Color.red;
            }
            if (MajorJackpot != null)
            {
                MajorJackpot.color = Color.red;
            }
            if (GrandJackpot != null)
            {
                GrandJackpot.color = Color.red;
            }
        }
    }

    public void SetProgressiveUIColored()
    {
        if (IsProgessiveEnabled)
        {
            CheckJackpotColors();

            if (MiniJackpot != null)
            {
                MiniJackpot.color = MiniJackpotColor;
            }
            if (MajorJackpot != null)
            {
                MajorJackpot.color = MajorJackpotColor;
            }
            if (GrandJackpot != null)
            {
                GrandJackpot.color = GrandJackpotColor;
            }
        }
    }

    public void CheckJackpotColors()
    {
        // A color left as Color.clear counts as unset and is filled from the text's current color;
        // colors set in the inspector are kept.
        if (MiniJackpot != null && MiniJackpotColor == Color.clear)
        {
            MiniJackpotColor = MiniJackpot.color;
        }
        if (MajorJackpot != null && MajorJackpotColor == Color.clear)
        {
            MajorJackpotColor = MajorJackpot.color;
        }
        if (GrandJackpot != null && GrandJackpotColor == Color.clear)
        {
            GrandJackpotColor = GrandJackpot.color;
        }
    }

    public void ShowRedProgressiveToaster(double minBet)
    {
        if (RedProgressiveToaster != null)
        {
            RedProgressiveToaster.SetActive(true);
            RedProgressiveToasterBetText.text = "Min Bet: " + string.Format("{0:n0}", minBet);
            // The toaster pops in from one-tenth scale to full size over 0.25 seconds with an
            // elastic ease.
            RedProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            HOTween.To(RedProgressiveToaster.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)).Ease(EaseType.EaseOutElastic));
        }
    }

    public void HideRedProgressiveToaster()
    {
        if (RedProgressiveToaster != null)
        {
            // It shrinks back over 0.25 seconds and is only deactivated once that tween completes.
            HOTween.To(RedProgressiveToaster.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f)).Ease(EaseType.EaseInBack).OnComplete(HideRedProgressiveToasterComplete));
        }
    }

    private void HideRedProgressiveToasterComplete()
    {
        if (RedProgressiveToaster != null)
        {
            RedProgressiveToaster.SetActive(false);
        }
    }

    public void ShowGreenProgressiveToaster()
    {
        if (GreenProgressiveToaster != null)
        {
            GreenProgressiveToaster.SetActive(true);
            GreenProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            // Same pop-in as the red toaster, without the bet text.
            HOTween.To(GreenProgressiveToaster.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)).Ease(EaseType.EaseOutElastic));
        }
    }

    public void HideGreenProgressiveToaster()
    {
        if (GreenProgressiveToaster != null)
        {
            // It is deactivated in the completion callback, after it has shrunk.
            HOTween.To(GreenProgressiveToaster.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f)).Ease(EaseType.EaseInBack).OnComplete(HideGreenProgressiveToasterComplete));
        }
    }

    private void HideGreenProgressiveToasterComplete()
    {
        if (GreenProgressiveToaster != null)
        {
            GreenProgressiveToaster.SetActive(false);
        }
    }

    public virtual bool ShouldShowProgressiveBetDialog()
    {
        // The base always allows the dialog; derived machines may override this to suppress it.
        return true;
    }
    #endregion

    #region Clean Up
    void OnDestroy()
    {
        // The tooltip lives under this object's parent, so it is not destroyed with this object
        // and is removed here.
        if (BetTooltipInstance != null)
        {
            Destroy(BetTooltipInstance.gameObject);
            BetTooltipInstance = null;
        }

        // Unsubscribes the three handlers Init added to the ChallengeManager singleton.
        ChallengeManager.Instance.OnChallengeProgress -= OnChallengeProgress;	
        ChallengeManager.Instance.OnChallengeCompleted -= OnChallengeCompleted;
        ChallengeManager.Instance.OnChallengeRedeemed -= OnChallengeRedeemed;
    }
    #endregion
}
