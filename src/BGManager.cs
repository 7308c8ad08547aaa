/*
 * Drives a slot machine's background: it keeps the tk2dSprite on this object scaled to the
 * screen's aspect ratio, turns on the scene objects and sprite for one screen mode at a time,
 * shows and hides transition objects, spawns effect prefabs for named trigger points, and controls
 * background music volume. Start builds AllSlotMusic and picks RandomSlotMusicIndex, and the
 * MusicVolume setter, Normal, SpinStart and SpinEnd all index into that list, so Start must run
 * before any of them. Every volume change goes through MusicVolume, which HOTween tweens by
 * property name for fades and for unducking. Each mode switch first kills this object's tweens and
 * then reapplies the user's mute setting.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

[ExecuteInEditMode]
public class BGManager : MonoBehaviour
{
    /// <summary>
    /// Each value except Main selects one prefab array in TriggerEffects. Main has no case there,
    /// so it falls to the default and spawns nothing.
    /// </summary>
    public enum TriggerPoint
    {
        Main,
        
        StartFreeSpinEntrance,
        MidFreeSpinEntrance,
        EndFreeSpinEntrance,
        
        StartBonusEntrance,
        MidBonusEntrance,
        EndBonusEntrance,
        
        StartProgressiveEntrance,
        MidProgressiveEntrance,
        EndProgressiveEntrance,
        
        StartFreeSpinExit,
        MidFreeSpinExit,
        EndFreeSpinExit,
        
        StartBonusExit,
        MidBonusExit,
        EndBonusExit,
        
        StartProgressiveExit,
        MidProgressiveExit,
        EndProgressiveExit,
        
        StandardWin,
        BigWin,
        EpicWin,
        MegaWin,
        FiveOfAKindWin,
        BonusWin,
        
        AnimationCancel,
        AnticipationStart,
        AnticipationFail,
        AnticipationSuccess,
        
        LevelUp,
        AchievementComplete
    }

    /// <summary>
    /// Sprite scale for a 4:3 screen. Rescale multiplies x and y by the current aspect ratio
    /// divided by 4/3.
    /// </summary>
    public Vector3 startingScale;
    /// <summary>
    /// When true, slot music starts in SpinStart and stops in SpinEnd, and Start adds the alternate
    /// tracks. When false, Normal plays one track continuously and the alternates are ignored.
    /// </summary>
    public bool MusicTiedToSpin;
    
    public AudioSource BonusMusic;
    public AudioSource ProgressiveMusic;
    public AudioSource FreeSpinMusic;
    
    public AudioSource SlotMusic;

    /// <summary>
    /// Read only in Start, and only when MusicTiedToSpin is true; otherwise AllSlotMusic holds just
    /// SlotMusic.
    /// </summary>
    public AudioSource[] AlternateSlotMusic;

	public AudioSource AmbientSound;
    
    /// <summary>
    /// Picks Stop over Pause when slot music ends at the end of a spin.
    /// </summary>
    public bool RestartMusicOnSpin;
    /// <summary>
    /// Candidate slot tracks, with SlotMusic always at index 0 and the alternates after it.
    /// </summary>
    private List<AudioSource> AllSlotMusic;
    /// <summary>
    /// Index into AllSlotMusic of the current track. It is set in Start and chosen again in
    /// SpinStart only when the current track is not playing.
    /// </summary>
    private int RandomSlotMusicIndex;

    public GameObject FreeSpinTransition;
    public GameObject BonusTransition;
    public GameObject ProgressiveTransition;
    /// <summary>
    /// Matched by name in ShowFreeSpinTransition and all deactivated by HideTransition. Neither
    /// method checks for null, so the list must be assigned.
    /// </summary>
    public List<GameObject> CustomTransitions;


    /// <summary>
    /// Sprite names passed to tk2dSprite.SetSprite by the mode methods. A null or empty name leaves
    /// the current sprite in place.
    /// </summary>
    public string MainBGSprite;
    public string BonusBGSprite;
    public string ProgressiveBGSprite;
    public string FreeSpinBGSprite;
    public string DoubleOrNothingBGSprite;
    
    public string FreeSpinTransitionSound;
    public string BonusTransitionSound;
    public string ProgressiveTransitionSound;

    public string FreeSpinTransitionType;
    public string BonusTransitionType;
    public string ProgressiveTransitionType;
    
    public string WinBGAnimation;
    public string BigWinBGAnimation;
    public string ShiftingBGAnimation;

    /// <summary>
    /// ScreenSwitch activates the one group that matches the requested screen and deactivates the
    /// other four.
    /// </summary>
    public GameObject[] MainSlotElements;
    public GameObject[] FreeSpinSlotElements;
    public GameObject[] BonusElements;
    public GameObject[] ProgressiveElements;
    public GameObject[] DoubleOrNothingElements;
    
    /// <summary>
    /// Prefab arrays looked up by TriggerPoint in TriggerEffects. A prefab is instantiated each
    /// time its trigger fires.
    /// </summary>
    public GameObject[] StartFreeSpinEntranceTransitionPrefabs;
    public GameObject[] MidFreeSpinEntranceTransitionPrefabs;
    public GameObject[] EndFreeSpinEntranceTransitionPrefabs;
    
    public GameObject[] StartBonusEntranceTransitionPrefabs;
    public GameObject[] MidBonusEntranceTransitionPrefabs;
    public GameObject[] EndBonusEntranceTransitionPrefabs;
    
    public GameObject[] StartProgressiveEntranceTransitionPrefabs;
    public GameObject[] MidProgressiveEntranceTransitionPrefabs;
    public GameObject[] EndProgressiveEntranceTransitionPrefabs;
    
    public GameObject[] StartFreeSpinExitTransitionPrefabs;
    public GameObject[] MidFreeSpinExitTransitionPrefabs;
    public GameObject[] EndFreeSpinExitTransitionPrefabs;
    
    public GameObject[] StartBonusExitTransitionPrefabs;
    public GameObject[] MidBonusExitTransitionPrefabs;
    public GameObject[] EndBonusExitTransitionPrefabs;
    
    public GameObject[] StartProgressiveExitTransitionPrefabs;
    public GameObject[] MidProgressiveExitTransitionPrefabs;
    public GameObject[] EndProgressiveExitTransitionPrefabs;

    public GameObject[] StandardWinPrefabs;
    public GameObject[] BigWinPrefabs;
    public GameObject[] EpicWinPrefabs;
    public GameObject[] MegaWinPrefabs;
    public GameObject[] FiveOfAKindWinPrefabs;
    public GameObject[] BonusWinPrefabs;
    
    public GameObject[] AnimationCancelPrefabs;
    
    public GameObject[] AnticipationStartPrefabs;
    public GameObject[] AnticipationFailPrefabs;
    public GameObject[] AnticipationSuccessPrefabs;
    
    public GameObject[] LevelUpPrefabs;
    public GameObject[] AchievementCompletePrefabs;

    /// <summary>
    /// Backing value for MusicVolume. Fades and ducking tween it from its current value.
    /// </summary>
    private float musicVol;


    /// <summary>
    /// Last aspect ratio applied by Rescale. Width over height is never -1, so the first call
    /// always applies a scale.
    /// </summary>
    float curRatio = -1;
    
    void Start ()
    {
        // Scales the sprite before the first frame is drawn.
        Rescale();
        
        if (BonusMusic != null)
        {
            // Bonus and progressive music objects start inactive.
            BonusMusic.gameObject.SetActive(false);
        }

        if (ProgressiveMusic != null)
        {
            ProgressiveMusic.gameObject.SetActive(false);
        }
        
        AllSlotMusic = new List<AudioSource>();
        // SlotMusic is added and used without a null check, so it must be assigned.
        AllSlotMusic.Add(SlotMusic);

        // Tied-to-spin music stays inactive until SpinStart turns on the chosen track.
        SlotMusic.gameObject.SetActive(!MusicTiedToSpin);
        
        if (AlternateSlotMusic != null && AlternateSlotMusic.Length > 0 && MusicTiedToSpin)
        {
            foreach (AudioSource source in AlternateSlotMusic)
            {
                AllSlotMusic.Add(source);
                // Alternates start inactive. SpinStart activates only the track it selects.
                source.gameObject.SetActive(false);
            }
        }

        // Random.Range with int arguments excludes the upper bound. For example, SlotMusic plus
        // two alternates gives a Count of 3 and an index of 0, 1 or 2.
        RandomSlotMusicIndex = Random.Range(0, AllSlotMusic.Count);

        if (AmbientSound != null)
        {
            AmbientSound.gameObject.SetActive(true);
        }
        
        // Must come after AllSlotMusic and the index are set, because the MusicVolume setter
        // indexes the list.
        UpdateSounds();
    }

    /// <summary>
    /// Maps the user's mute flag to a volume of 0 or 1 through the MusicVolume setter, which also
    /// plays or pauses the ambient sound.
    /// </summary>
    void UpdateSounds()
    {
        if (UserManager.Instance.User.MuteMusic)
        {
            MusicVolume = 0;
        }
        else
        {
            MusicVolume = 1;
        }
    }
    
    void Update ()
    {
        // Runs every frame, and in the editor through ExecuteInEditMode, but Rescale only changes
        // the scale when the ratio differs from curRatio.
        Rescale();
    }

    private void Rescale()
    {
        var thisRatio = (float)Screen.width / (float)Screen.height;
        if (thisRatio != curRatio)
        {
            curRatio = thisRatio;
            float baseRatio = 4.0f / 3.0f;
			// x and y get the same factor, so the sprite keeps its proportions and only grows with
			// the width. For example, startingScale (1,1,1) on a 16:9 screen gives 1.778 / 1.333 ≈
			// 1.333, so the scale becomes (1.333, 1.333, 1). A 4:3 screen leaves it unchanged.
			Vector3 scaleAdjust = new Vector3((startingScale.x * thisRatio) / baseRatio, (startingScale.y * thisRatio) / baseRatio, startingScale.z);
            // Requires a tk2dSprite on this GameObject. The same holds for every SetSprite call
            // below.
            GetComponent<tk2dSprite>().scale = scaleAdjust;
        }
    }
    
    public void ShowFreeSpinTransition(TransitionDialog dialog)
    {
        // A TradeDialog takes the custom-transition path, and FreeSpinTransition is not shown for
        // it.
        if (dialog != null && (dialog as TradeDialog) != null)
        {
            foreach (GameObject ct in CustomTransitions)
            {
                if (ct.name.Contains((dialog as TradeDialog).TradeSource))
                {
                    ct.SetActive(true);
                    
                    // Only the first CustomTransitions entry whose name contains the trade source
                    // is shown. If nothing matches, no transition appears.
                    break;
                }
            }
        }
        else if (FreeSpinTransition != null)
        {
            FreeSpinTransition.SetActive(true);

            if (FreeSpinTransition.GetComponent<TempleGatesFreespinTransition>() != null)
            {
                // The as-cast passes null when the dialog is not a PickRewardTransitionDialog.
                FreeSpinTransition.GetComponent<TempleGatesFreespinTransition>().Init(dialog as PickRewardTransitionDialog);
            }
        }
    }

    public void ShowBonusTransition(TransitionDialog dialog)
    {
        if (BonusTransition != null)
        {
            BonusTransition.SetActive(true);
        }
    }

    public void ShowProgressiveTransition(TransitionDialog dialog)
    {
        if (ProgressiveTransition != null)
        {
            ProgressiveTransition.SetActive(true);
        }
    }
    
    /// <summary>
    /// Deactivates every transition, whichever Show method was called, so it can be called without
    /// knowing which transition is up.
    /// </summary>
    public void HideTransition()
    {
        if (FreeSpinTransition != null)
        {
            FreeSpinTransition.SetActive(false);
        }
        
        if (BonusTransition != null)
        {
            BonusTransition.SetActive(false);
        }

        if (ProgressiveTransition != null)
        {
            ProgressiveTransition.SetActive(false);
        }
        
        foreach (GameObject ct in CustomTransitions)
        {
            ct.SetActive(false);
        }
    }
    
    public void TriggerEffects(TriggerPoint trigger)
    {
        GameObject[] prefabs;
        // Used only in the log message for null entries. The default branch leaves it as
        // "Unknown".
        string name = "Unknown";
        
        switch (trigger)
        {
            // FreeSpin
            case TriggerPoint.StartFreeSpinEntrance:
                prefabs = StartFreeSpinEntranceTransitionPrefabs;
                name = "StartFreeSpinEntrance";
            break;
                
            case TriggerPoint.MidFreeSpinEntrance:
                prefabs = MidFreeSpinEntranceTransitionPrefabs;
                name = "MidFreeSpinEntrance";                
            break;

            case TriggerPoint.EndFreeSpinEntrance:
                prefabs = EndFreeSpinEntranceTransitionPrefabs;
                name = "EndFreeSpinEntrance";
            break;
                
            // Bonus
            case TriggerPoint.StartBonusEntrance:
                prefabs = StartBonusEntranceTransitionPrefabs;
                name = "StartBonusEntrance";
            break;
                
            case TriggerPoint.MidBonusEntrance:
                prefabs = MidBonusEntranceTransitionPrefabs;
                name = "MidBonusEntrance";
            break;
                
            case TriggerPoint.EndBonusEntrance:
                prefabs = EndBonusEntranceTransitionPrefabs;
                name = "EndBonusEntrance";
            break;
            
            // Progressive
            case TriggerPoint.StartProgressiveEntrance:
                prefabs = StartProgressiveEntranceTransitionPrefabs;
                name = "StartProgressiveEntrance";
            break;
                
            case TriggerPoint.MidProgressiveEntrance:
                prefabs = MidProgressiveEntranceTransitionPrefabs;
                name = "MidProgressiveEntrance";
            break;
                
            case TriggerPoint.EndProgressiveEntrance:
                prefabs = EndProgressiveEntranceTransitionPrefabs;
                name = "EndProgressiveEntrance";
            break;
                
            // FreeSpin
            case TriggerPoint.StartFreeSpinExit:
                prefabs = StartFreeSpinExitTransitionPrefabs;
                name = "StartFreeSpinExit";
            break;

            case TriggerPoint.MidFreeSpinExit:
                prefabs = MidFreeSpinExitTransitionPrefabs;
                name = "MidFreeSpinExit";
            break;
                
            case TriggerPoint.EndFreeSpinExit:
                prefabs = EndFreeSpinExitTransitionPrefabs;
                name = "EndFreeSpinExit";
            break;    
            
            // Bonus
            case TriggerPoint.StartBonusExit:
                prefabs = StartBonusExitTransitionPrefabs;
                name = "StartBonusExit";
            break;

            case TriggerPoint.MidBonusExit:
                prefabs = MidBonusExitTransitionPrefabs;
                name = "MidBonusExit";
            break;

            case TriggerPoint.EndBonusExit:
                prefabs = EndBonusExitTransitionPrefabs;
                name = "EndBonusExit";
            break;

            // Progressive
            case TriggerPoint.StartProgressiveExit:
                prefabs = StartProgressiveExitTransitionPrefabs;
                name = "StartProgressiveExit";
            break;

            case TriggerPoint.MidProgressiveExit:
                prefabs = MidProgressiveExitTransitionPrefabs;
                name = "MidProgressiveExit";
            break;

            case TriggerPoint.EndProgressiveExit:
                prefabs = EndProgressiveExitTransitionPrefabs;
                name = "EndProgressiveExit";
            break;
                
            // Wins
            case TriggerPoint.StandardWin:
                prefabs = StandardWinPrefabs;
                name = "StandardWin";
            break;
            
            case TriggerPoint.BigWin:
                prefabs = BigWinPrefabs;
                name = "BigWin";
            break;
            
            case TriggerPoint.EpicWin:
                prefabs = EpicWinPrefabs;
                name = "EpicWin";
            break;
                
            case TriggerPoint.MegaWin:
                prefabs = MegaWinPrefabs;
                name = "MegaWin";
            break;
                
            case TriggerPoint.FiveOfAKindWin:
                prefabs = FiveOfAKindWinPrefabs;
                name = "FiveOfAKindWin";
            break;

            // Animation Cancel
            case TriggerPoint.AnimationCancel:
                prefabs = AnimationCancelPrefabs;
                name = "AnimationCancel";
            break;

            // Anticipation
            case TriggerPoint.AnticipationStart:
                prefabs = AnticipationStartPrefabs;
                name = "AnticipationStart";
            break;
            
            case TriggerPoint.AnticipationFail:
                prefabs = AnticipationFailPrefabs;
                name = "AnticipationFail";
            break;
            
            case TriggerPoint.AnticipationSuccess:
                prefabs = AnticipationSuccessPrefabs;
                name = "AnticipationSuccess";
            break;
                
            // Level Up
            case TriggerPoint.LevelUp:
                prefabs = LevelUpPrefabs;
                name = "LevelUp";
            break;
            
            // Achievement Complete
            case TriggerPoint.AchievementComplete:
                prefabs = AchievementCompletePrefabs;
                name = "AchievementComplete";
            break;
			
			// Bonus Win
			case TriggerPoint.BonusWin:
                prefabs = BonusWinPrefabs;
                name = "BonusWin";
            break;
                
            default:
                // Main and any value without a case end up here, so nothing is spawned.
                prefabs = null;
            break;
        }
        
        // A null array is skipped silently. A null entry is logged and skipped, and the remaining
        // entries are still spawned.
        if (prefabs != null)
        {
            foreach (GameObject prefab in prefabs)
            {
                if (prefab != null)
                {
                    // Instances are not parented, stored or destroyed here, so how long each lives
                    // depends on the prefab itself.
                    GameObject.Instantiate(prefab);
                }
                else
                {
                    Debug.Log("TriggerEffects - null prefab in array: " + name);
                }
            }
        }
    }

    /// <summary>
    /// Turns off every group that does not match before turning on the matching one. An object
    /// listed in both the target group and another group therefore ends up active. A type that
    /// matches none of the five leaves every group off.
    /// </summary>
    public void ScreenSwitch(ScreenType type)
    {
        if (type != ScreenType.Bonus)
        {
            foreach (GameObject o in BonusElements)
            {
                o.SetActive(false);
            }
        }
        
        if (type != ScreenType.Progressive)
        {
            foreach (GameObject o in ProgressiveElements)
            {
                o.SetActive(false);
            }
        }
        
        if (type != ScreenType.FreeSpinSlot)
        {
            foreach (GameObject o in FreeSpinSlotElements)
            {
                o.SetActive(false);
            }
        }

        if (type != ScreenType.MainSlot)
        {
            foreach (GameObject o in MainSlotElements)
            {
                o.SetActive(false);
            }
        }
        
		if(type != ScreenType.DoubleOrNothing)
		{
            foreach (GameObject o in DoubleOrNothingElements)
            {
                o.SetActive(false);
            }
		}

        if (type == ScreenType.Bonus)
        {
            foreach (GameObject o in BonusElements)
            {
                o.SetActive(true);
            }
        }
        
        if (type == ScreenType.Progressive)
        {
            foreach (GameObject o in ProgressiveElements)
            {
                o.SetActive(true);
            }
        }
        
        if (type == ScreenType.FreeSpinSlot)
        {
            foreach (GameObject o in FreeSpinSlotElements)
            {
                o.SetActive(true);
            }
        }

        if (type == ScreenType.MainSlot)
        {
            foreach (GameObject o in MainSlotElements)
            {
                o.SetActive(true);
            }
        }
        
		if(type == ScreenType.DoubleOrNothing)
		{
            foreach (GameObject o in DoubleOrNothingElements)
            {
                o.SetActive(true);
            }
		}
    }

    public void FreeSpin()
    {
        // Stops any fade or unduck in progress so it cannot overwrite the volume that UpdateSounds
        // sets next. The other mode methods follow the same order.
        HOTween.Kill(this);
        
        UpdateSounds();
        
        ScreenSwitch(ScreenType.FreeSpinSlot);
        
        if (!string.IsNullOrEmpty(FreeSpinBGSprite))
        {
            GetComponent<tk2dSprite>().SetSprite(FreeSpinBGSprite);
        }
    }

    public void Normal()
    {
        HOTween.Kill(this);
        
        UpdateSounds();
        
        ScreenSwitch(ScreenType.MainSlot);
        
        if (!string.IsNullOrEmpty(MainBGSprite))
        {
            GetComponent<tk2dSprite>().SetSprite(MainBGSprite);
        }

        // With spin-tied music, all tracks are paused here and nothing plays until the next
        // SpinStart.
        if (MusicTiedToSpin)
        {
            foreach (AudioSource sc in AllSlotMusic)
            {
                sc.Pause();
            }
        }
        else
        {
            // Pauses every track first so that only the current track is playing afterwards.
            foreach (AudioSource sc in AllSlotMusic)
            {
                sc.Pause();
            }
            
            AllSlotMusic[RandomSlotMusicIndex].Play();
            // Sets the volume directly on this track.
            AllSlotMusic[RandomSlotMusicIndex].volume = MusicVolume;

            if (AmbientSound != null)
            {
                AmbientSound.Play();
            }
        }
    }

    public void Bonus()
    {
        HOTween.Kill(this);
        
        UpdateSounds();
        
        ScreenSwitch(ScreenType.Bonus);
        
        if (!string.IsNullOrEmpty(BonusBGSprite))
        {
            GetComponent<tk2dSprite>().SetSprite(BonusBGSprite);
        }
    }
    
    public void Progressive()
    {
        HOTween.Kill(this);
        
        UpdateSounds();
        
        ScreenSwitch(ScreenType.Progressive);
        
        if (!string.IsNullOrEmpty(ProgressiveBGSprite))
        {
            GetComponent<tk2dSprite>().SetSprite(ProgressiveBGSprite);
        }
    }

    public void DoubleOrNothing()
    {
        HOTween.Kill(this);
        
        UpdateSounds();
        
        ScreenSwitch(ScreenType.DoubleOrNothing);
        
        if (!string.IsNullOrEmpty(DoubleOrNothingBGSprite))
        {
            GetComponent<tk2dSprite>().SetSprite(DoubleOrNothingBGSprite);
        }
    }
    
    public void SpinStart()
    {
        if (MusicTiedToSpin)
        {
            // Stops any SpinEnd fade that is still running before the volume is reset.
            HOTween.Kill(this);
        
            UpdateSounds();
            
            // A paused or stopped track is not playing, so each new spin after SpinEnd may draw a
            // different track, or the same one again.
            if (!AllSlotMusic[RandomSlotMusicIndex].isPlaying)
            {
                RandomSlotMusicIndex = Random.Range(0, AllSlotMusic.Count);
                AllSlotMusic[RandomSlotMusicIndex].gameObject.SetActive(true);
                // Plays only if the object is actually active in the scene. An inactive parent
                // keeps it inactive even after SetActive(true).
                if (AllSlotMusic[RandomSlotMusicIndex].gameObject.activeInHierarchy)
                {
                    AllSlotMusic[RandomSlotMusicIndex].Play();
                    // The setter call inside UpdateSounds reached the previously selected track,
                    // so the newly drawn one gets its volume here.
                    AllSlotMusic[RandomSlotMusicIndex].volume = MusicVolume;
                }
            }
        }
    }

    public void SpinEnd()
    {
        if (MusicTiedToSpin)
        {
            if (AllSlotMusic[RandomSlotMusicIndex].gameObject.activeInHierarchy &&
                AllSlotMusic[RandomSlotMusicIndex].isPlaying)
            {
                // Fades to 0 over two seconds before stopping or pausing. When music is muted,
                // FadeBGAudio returns without tweening and never runs this callback, so the track
                // keeps playing at volume 0. After a fade, MusicVolume stays at 0 until
                // UpdateSounds runs again, for example in SpinStart.
                FadeBGAudio(2f, 0f, () =>
                {
                    if (RestartMusicOnSpin)
                    {
                        AllSlotMusic[RandomSlotMusicIndex].Stop();
                    }
                    else
                    {
                        AllSlotMusic[RandomSlotMusicIndex].Pause();
                    }
                });
            }
        }
    }
    
    public void SpinEndInstant()
    {
        if (MusicTiedToSpin)
        {
            // Same checks as SpinEnd, but it stops or pauses at once and leaves the volume
            // unchanged.
            if (AllSlotMusic[RandomSlotMusicIndex].gameObject.activeInHierarchy &&
                AllSlotMusic[RandomSlotMusicIndex].isPlaying)
            {
                if (RestartMusicOnSpin)
                {
                    AllSlotMusic[RandomSlotMusicIndex].Stop();
                }
                else
                {
                    AllSlotMusic[RandomSlotMusicIndex].Pause();
                }
            }
        }
    }

    public float MusicVolume
    {
        get
        {
            return musicVol;
        }
        set
        {
            // Besides the stored value, the setter updates the bonus, free spin and progressive
            // sources and only the current slot track. Other tracks in AllSlotMusic keep their old
            // volume.
            musicVol = value;

            if (BonusMusic != null)
            {
                BonusMusic.volume = value;
            }
            if (FreeSpinMusic != null)
            {
                FreeSpinMusic.volume = value;
            }
            if (ProgressiveMusic != null)
            {
                ProgressiveMusic.volume = value;
            }
            // Throws if called before Start has built AllSlotMusic.
            AllSlotMusic[RandomSlotMusicIndex].volume = value;

            if (AmbientSound != null)
            {
                // Only a value of exactly 1 plays the ambient sound. Every other value, including
                // 0.3 from ducking and intermediate tween values, pauses it.
                if (value == 1)
                {
                    AmbientSound.Play();
                }
                else
                {
                    AmbientSound.Pause();
                }
            }
        }
    }

    /// <summary>
    /// Tweens MusicVolume to the target over time seconds, then calls the optional callback. When
    /// music is muted, it returns at once and never calls the callback.
    /// </summary>
    public void FadeBGAudio(float time, float target, System.Action callback)
    {
        if (UserManager.Instance.User.MuteMusic)
            return;
        
        // A new fade replaces any tween already running on this object, including an unduck.
        HOTween.Kill(this);
        
        // HOTween finds the MusicVolume property by name, so renaming the property breaks the
        // tween.
        HOTween.To(this, time, new TweenParms()
            .Prop("MusicVolume", target)
            .OnComplete((TweenDelegate.TweenCallback)delegate()
            {
                if (callback != null)
                {
                    callback();
                }
            }));
    }

    public void FadeBGAudioToZero(float time)
    {
        FadeBGAudio(time, 0f, null);
    }

    public void FadeBGAudioToOne(float time)
    {
        FadeBGAudio(time, 1f, null);
    }
    
    public void DuckBGAudio(float time)
    {
        // Only durations above 3 seconds duck, and only while music is not muted. Shorter
        // durations leave the volume unchanged.
        if (time > 3 && !UserManager.Instance.User.MuteMusic)
        {
            // Cancels an unduck that is still ramping up so it cannot raise the volume above the
            // new duck.
            if (duckTween != null)
            {
                HOTween.Kill(duckTween);
                duckTween = null;
            }

            // Ducking sets the volume to 0.3 at once, with no fade.
            MusicVolume = 0.3f;
            
            StopCoroutine("UnduckBGAudio");
            // The coroutine is started by name so that StopCoroutine with the same name can cancel
            // it. A new duck therefore restarts the wait. For example, Duck(5) followed by Duck(4)
            // two seconds later brings the volume back four seconds after the second call.
            StartCoroutine("UnduckBGAudio", time);
        }
    }

    /// <summary>
    /// Holds the unduck tween so that a later duck can kill it.
    /// </summary>
    private Tweener duckTween;
    
    public IEnumerator UnduckBGAudio(float time)
    {
        // Waits for the duck duration, then raises MusicVolume from its current value to 1 over
        // one second.
        yield return new WaitForSeconds(time);

        duckTween = HOTween.To(this, 1f, "MusicVolume", 1f);
    }

    // Delete References
    private void OnDestroy()
    {
        // Runs when Unity destroys the component. Any later call into this component finds these
        // fields null.
        BonusMusic = null;
        ProgressiveMusic = null;
        FreeSpinMusic = null;
        SlotMusic = null;
        AlternateSlotMusic = null;
        AllSlotMusic = null;
        AmbientSound = null;
        
        FreeSpinTransition = null;
        BonusTransition = null;
        ProgressiveTransition = null;
        CustomTransitions = null;
        MainBGSprite = null;
        BonusBGSprite = null;
        ProgressiveBGSprite = null;
        FreeSpinBGSprite = null;
        DoubleOrNothingBGSprite = null;

        FreeSpinTransitionSound = null;
        BonusTransitionSound = null;
        ProgressiveTransitionSound = null;

        FreeSpinTransitionType = null;
        BonusTransitionType = null;
        ProgressiveTransitionType = null;

        WinBGAnimation = null;
        BigWinBGAnimation = null;
        ShiftingBGAnimation = null;

        MainSlotElements = null;
        FreeSpinSlotElements = null;
        BonusElements = null;
        ProgressiveElements = null;
        DoubleOrNothingElements = null;

        StartFreeSpinEntranceTransitionPrefabs = null;
        MidFreeSpinEntranceTransitionPrefabs = null;
        EndFreeSpinEntranceTransitionPrefabs = null;

        StartBonusEntranceTransitionPrefabs = null;
        MidBonusEntranceTransitionPrefabs = null;
        EndBonusEntranceTransitionPrefabs = null;

        StartProgressiveEntranceTransitionPrefabs = null;
        MidProgressiveEntranceTransitionPrefabs = null;
        EndProgressiveEntranceTransitionPrefabs = null;

        StartFreeSpinExitTransitionPrefabs = null;
        MidFreeSpinExitTransitionPrefabs = null;
        EndFreeSpinExitTransitionPrefabs = null;

        StartBonusExitTransitionPrefabs = null;
        MidBonusExitTransitionPrefabs = null;
        EndBonusExitTransitionPrefabs = null;

        StartProgressiveExitTransitionPrefabs = null;
        MidProgressiveExitTransitionPrefabs = null;
        EndProgressiveExitTransitionPrefabs = null;

        StandardWinPrefabs = null;
        BigWinPrefabs = null;
        EpicWinPrefabs = null;
        MegaWinPrefabs = null;
        FiveOfAKindWinPrefabs = null;
        BonusWinPrefabs = null;

        AnimationCancelPrefabs = null;

        AnticipationStartPrefabs = null;
        AnticipationFailPrefabs = null;
        AnticipationSuccessPrefabs = null;

        LevelUpPrefabs = null;
        AchievementCompletePrefabs = null;
    }
}
