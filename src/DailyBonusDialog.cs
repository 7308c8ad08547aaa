/*
 * Plays the daily bonus reveal: Init stores the streak and credit amounts, and Open reads them to
 * fill the labels and schedule every animation and sound on HOTween delays counted from when Open
 * runs. A streak of five or less highlights one day tile. A longer streak flies the title and
 * tiles off screen and grows a streak counter instead. Both paths then pop in the multiplier and
 * VIP labels and count the total up through Credits, and only then show the collect button, which
 * raises OnClose and closes the dialog.
 */
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyBonusDialog : DialogView {

    // **these are in the prefab** //
    public tk2dTextMesh BonusText;
    public tk2dTextMesh MultiplierText;
    public tk2dTextMesh VIPText;
    public tk2dTextMesh TotalText;
    public tk2dSprite TitleSprite;
    public Transform StreakUnit;
    public tk2dTextMesh StreakText;
    public tk2dTextMesh StreakTextShadow;
    public List<tk2dSprite> DaySprites;
    public List<tk2dTextMesh> DayText;

    public tk2dUIItem CollectButton;
    public AudioClip DailyAudio;
    public AudioClip MultiplierAudio;
    public AudioClip VIPAudio;
    public AudioClip TotalAudio;
    public float Volume = 1f;
    public GameObject Lights;

    /// <summary>
    /// Filled only by Init and read by Open, so Init must run first.
    /// </summary>
    private int Streak;
    private int Multiplier;
    private double CreditBase;
    private double VIPCredit;
    private double TotalCredits;
    /// <summary>
    /// Backing value for Credits, zero at start, so the count-up runs from 0 to TotalCredits.
    /// </summary>
    private double credits;

    public override void Open() {
        // set up text elements
        this.MultiplierText.text = "x"+this.Multiplier.ToString();
        this.BonusText.text = Util.CreditFormat(this.CreditBase);
        this.VIPText.text = Util.CreditFormat(this.VIPCredit);

        // Blank until the count-up, 3.9 seconds later, writes the running figure through the
        // Credits setter.
        this.TotalText.text = " ";
        
        // set up animations
        if (this.Streak <= 5) { // animation 1
            // Streak is 1-based, so streak 3 highlights DaySprites[2], labels DayText[2] as today
            // and DayText[3] as tomorrow.
            tk2dSprite daySprite = DaySprites[this.Streak - 1];
            tk2dTextMesh thisDayText = DayText[this.Streak - 1];
            tk2dTextMesh nextDayText = null;

            // On the last listed day, e.g. streak 5 with five labels, there is no next label, so
            // no tomorrow text is written.
            if (DayText.Count > this.Streak) {
                nextDayText = DayText[this.Streak];
            }
            
            thisDayText.text = "Today";
            
            if (nextDayText != null) {
                
                nextDayText.text = "Tomorrow";
            }

            // bounce until the end
            HOTween.To(daySprite.transform, 1f, new TweenParms().Prop("localScale", new Vector3(2, 2, 2)).Delay(0.25f).Ease(EaseType.EaseInOutElastic));
            // Scale and tilt rise to 2x and 10 degrees between 0.25 and 1.25 seconds; the next two
            // tweens start at 1.5 seconds and settle the tile at 1.25x with no tilt, so it stays
            // enlarged.
            HOTween.To(daySprite.transform, 1f, new TweenParms().Prop("localRotation", new Vector3(0, 0, 10)).Delay(0.25f).Ease(EaseType.EaseInOutElastic));
            HOTween.To(daySprite.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1.25f, 1.25f, 1.25f)).Delay(1.5f).Ease(EaseType.EaseOutElastic));
            HOTween.To(daySprite.transform, 1f, new TweenParms().Prop("localRotation", new Vector3(0, 0, 0)).Delay(1.5f).Ease(EaseType.EaseOutElastic));

        } else {                // animation 2
            // Delays stagger the pieces from the centre outward: tile 2 and the title at 0.1
            // seconds, tiles 1 and 3 at 0.175, the outer tiles at 0.25, each moving for two
            // seconds.
            float intervalDuration = 2.0f;
            float animationDelay = 0.1f;                
            float secondaryAnimationDelay = 0.175f;
            float offScreenDelay = 0.25f;

            // Text and shadow are committed before StreakUnit, scaled to zero in Awake, is
            // activated and grown, so the number is correct when it appears.
            this.StreakText.text = Streak.ToString();
            this.StreakTextShadow.text = Streak.ToString();
            this.StreakText.Commit();
            this.StreakTextShadow.Commit();
            this.StreakUnit.gameObject.SetActive(true);

            // The trailing true makes each change relative to the current value, so pieces fan out
            // left, up and right from where they sit; this path needs at least five DaySprites.
            HOTween.To(this.TitleSprite.transform, intervalDuration, new TweenParms().Prop("position", new Vector3(0, 1000, 0), true).Delay(animationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[0].transform, intervalDuration, new TweenParms().Prop("position", new Vector3(-1000, 250, 0), true).Delay(offScreenDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[1].transform, intervalDuration, new TweenParms().Prop("position", new Vector3(-500, 500, 0), true).Delay(secondaryAnimationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[2].transform, intervalDuration, new TweenParms().Prop("position", new Vector3(0, 1000, 0), true).Delay(animationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[3].transform, intervalDuration, new TweenParms().Prop("position", new Vector3(500, 500, 0), true).Delay(secondaryAnimationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[4].transform, intervalDuration, new TweenParms().Prop("position", new Vector3(1000, 250, 0), true).Delay(offScreenDelay).Ease(EaseType.Linear));

            HOTween.To(this.DaySprites[0].transform, intervalDuration, new TweenParms().Prop("localScale", new Vector3(10, 9, 0), true).Delay(offScreenDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[1].transform, intervalDuration, new TweenParms().Prop("localScale", new Vector3(5, 4, 0), true).Delay(secondaryAnimationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[2].transform, intervalDuration, new TweenParms().Prop("localScale", new Vector3(7, 10, 0), true).Delay(animationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[3].transform, intervalDuration, new TweenParms().Prop("localScale", new Vector3(1, 5, 0), true).Delay(secondaryAnimationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[4].transform, intervalDuration, new TweenParms().Prop("localScale", new Vector3(10, 3, 0), true).Delay(offScreenDelay).Ease(EaseType.Linear));

            HOTween.To(this.TitleSprite.transform, intervalDuration, new TweenParms().Prop("rotation", new Vector3(360, 0, 0), true).Delay(animationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[0].transform, intervalDuration, new TweenParms().Prop("rotation", new Vector3(360, 0, 0), true).Delay(offScreenDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[1].transform, intervalDuration, new TweenParms().Prop("rotation", new Vector3(0, 360, 0), true).Delay(secondaryAnimationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[2].transform, intervalDuration, new TweenParms().Prop("rotation", new Vector3(0, 0, 360), true).Delay(animationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[3].transform, intervalDuration, new TweenParms().Prop("rotation", new Vector3(90, 360, 90), true).Delay(secondaryAnimationDelay).Ease(EaseType.Linear));
            HOTween.To(this.DaySprites[4].transform, intervalDuration, new TweenParms().Prop("rotation", new Vector3(90, 360, 90), true).Delay(offScreenDelay).Ease(EaseType.Linear));

            // Absolute target: grows the counter from Awake's zero scale to full size with an
            // elastic overshoot.
            HOTween.To(this.StreakUnit.transform, intervalDuration, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Delay(animationDelay).Ease(EaseType.EaseOutElastic));
            
        } 
        // Both paths share this tail: the multiplier grows at 1.9 seconds and turns yellow at 3,
        // and the VIP label grows at 2.9.
        HOTween.To(this.MultiplierText.transform, 1, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Delay(1.9f).Ease(EaseType.EaseOutElastic));
        HOTween.To(this.MultiplierText, 0.75f, new TweenParms().Prop("color", new Color(1f, 0.97f, 0.43f)).Delay(3f).Ease(EaseType.Linear));

        HOTween.To(this.VIPText.transform, 1, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Delay(2.9f).Ease(EaseType.EaseOutElastic));

        // HOTween finds Credits by this name string, so renaming the property breaks the count-up.
        // It runs from 3.9 to 5.5 seconds, and only its completion shows the collect button.
        HOTween.To(this, 1.6f, new TweenParms().Prop("Credits", new PlugDouble(this.TotalCredits)).Delay(3.9f).Ease(EaseType.Linear).OnComplete(() => {
            this.CollectButton.gameObject.SetActive(true);
        }));


       this.gameObject.SetActive(true);

       // The tweens only start on later updates, so hiding the button here keeps it hidden until
       // the count-up completes.
       this.CollectButton.gameObject.SetActive(false);

        // play audio
       var seq = new Sequence();

       // Intervals accumulate, so cues land at 0.5, 1.5, 2.5 and 3.5 seconds: daily, multiplier,
       // VIP, then total with the lights on.
       seq.AppendInterval(0.5f);
       seq.AppendCallback(() => { SlotsAudioManager.Instance.Play(this.DailyAudio, this.Volume); });
       seq.AppendInterval(1);
       seq.AppendCallback(() => { SlotsAudioManager.Instance.Play(this.MultiplierAudio, this.Volume); });
       seq.AppendInterval(1);
       seq.AppendCallback(() => { SlotsAudioManager.Instance.Play(this.VIPAudio, this.Volume); });
       seq.AppendInterval(1);


       seq.AppendCallback(() => {
           SlotsAudioManager.Instance.Play(this.TotalAudio, this.Volume);
           this.Lights.gameObject.SetActive(true);
       });

       seq.Play();
    }

    /// <summary>
    /// Open reads these once when it runs; the total is handed to the count-up tween at that
    /// moment.
    /// </summary>
    public void Init(int streakval, double creditBase, int multiplier, double vipCredit, double totalCredits) {
        this.Streak = streakval;
        this.CreditBase = creditBase;
        this.Multiplier = multiplier;
        this.VIPCredit = vipCredit;
        this.TotalCredits = totalCredits;
    }

    public event Action OnClose;

    /// <summary>
    /// Zero scale lets Open's tweens grow these pieces from nothing. Lights and streak counter stay
    /// hidden until their cue, and the click handler is wired once per instance.
    /// </summary>
    void Awake() {
        this.StreakUnit.gameObject.transform.localScale = new Vector3(0,0,0);
        this.MultiplierText.gameObject.transform.localScale = new Vector3(0,0,0);
        this.VIPText.gameObject.transform.localScale = new Vector3(0,0,0);
        this.Lights.gameObject.SetActive(false);
        this.StreakUnit.gameObject.SetActive(false);


        CollectButton.OnClick += CollectButton_OnClick;
    }

    void Start() {
        
    }
    private void CollectButton_OnClick() {
        // Kill(this) stops only tweens targeting this dialog, which is the Credits count-up;
        // transform tweens keep running.
        HOTween.Kill(this); // in case we stop the dailybonus early
        if (this.OnClose != null) {
            this.OnClose();
        }
        this.Close();
    }

    /// <summary>
    /// A property so HOTween can drive it; Commit rebuilds the mesh each update so the counting
    /// number shows every frame.
    /// </summary>
    public double Credits {
        get {
            return this.credits;
        }
        set {
            this.credits = value;
            this.TotalText.text = Util.CreditFormat(this.credits);
            this.TotalText.Commit();
        }
    }
}
