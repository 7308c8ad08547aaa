/*
 * Drives an in-game settings menu dialog. Start wires the button clicks once; toggle handlers flip
 * a flag on the current user and then call UpdateButtonStates so the right button of each on/off
 * pair shows. Navigation buttons close the dialog and then raise OnClick with a ClickAction. Init
 * records where the menu was opened from, and UpdateMenuRows uses that to hide rows and shift the
 * layout. The sound and tournament toggles also raise their own events, and visibility is read
 * from the UserManager and SaleManager singletons each time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using Engine;
using TranslationTools;

public class MenuDialog : DialogView
{
    /// <summary>
    /// Compared against Source in UpdateMenuRows; only the lobby value changes the layout, and any
    /// other string gets the full menu.
    /// </summary>
    public const string MENU_SRC_LOBBY = "lobby";
    public const string MENU_SRC_SLOTMACHINE = "slotmachine";
	public tk2dUIItem MapButton;
	public tk2dUIItem PurchaseButton;
    public GameObject SaleSticker;
    public tk2dTextMesh SalePercentageDiscount;
    public tk2dUIItem HelpButton;
	public tk2dUIItem CloseButton;
	public tk2dUIItem SupportButton;
	public event EventHandler<MenuEventArgs> OnClick;

	public tk2dUIItem MuteSound;
	public tk2dUIItem MuteMusic;
	public tk2dUIItem MuteSoundGray;
	public tk2dUIItem MuteMusicGray;

    public tk2dUIItem QuickTournamentOn;
    public tk2dUIItem QuickTournamentOff;
    public tk2dUIItem QuickTournamentRow;
    public tk2dUIItem QuickSpinOnButton;
    public tk2dUIItem QuickSpinOffButton;
    public tk2dUIItem QuickSpinRow;

    public List<tk2dUIItem> MenuRows;

    private string Source;
    /// <summary>
    /// Layout values in local units: rows stack downward from MenuButtonStartingY in steps of
    /// MenuButtonHeight, the close button has its own starting Y, and the lobby menu shifts both
    /// down by 100.
    /// </summary>
    private float MenuButtonStartingY = 147;
    private float MenuCloseButtonStartingY = 114;
    private float MenuButtonHeight = 55;
    public event Action OnSoundSettingsChanged;
    public event Action OnTournamentSettingsChanged;

	private void Start() 
    {
		MapButton.OnClick += MapButton_OnClick;
		PurchaseButton.OnClick += PurchaseButton_OnClick;
		HelpButton.OnClick += HelpButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
		SupportButton.OnClick += SupportButton_OnClick;
        MuteSound.OnClick += MuteSound_OnClick;
        MuteMusic.OnClick += MuteMusic_OnClick;
        // The gray variants share the normal buttons' handlers, so whichever button of a pair is
        // visible toggles the same user flag.
        MuteSoundGray.OnClick += MuteSound_OnClick;
        MuteMusicGray.OnClick += MuteMusic_OnClick;
        QuickSpinOnButton.OnClick += QuickSpin_OnClick;
        QuickSpinOffButton.OnClick += QuickSpin_OnClick;
        QuickTournamentOn.OnClick += QuickTournamentButton_OnClick;
        QuickTournamentOff.OnClick += QuickTournamentButton_OnClick;
        // UpdateButtonStates only sets visibility from current user flags, so calling it here and
        // again from Init is harmless.
        UpdateButtonStates();
    }

    /// <summary>
    /// Source must be set before UpdateMenuRows runs; with Source still null the menu is laid out
    /// as the non-lobby version.
    /// </summary>
    public void Init(string source)
    {
        Source = source;
        UpdateButtonStates();
        UpdateMenuRows();
    }
    
    public void UpdateButtonStates()
    {
        if (UserManager.Instance.User.MuteMusic)
        {
            MuteMusic.gameObject.SetActive(false);
            MuteMusicGray.gameObject.SetActive(true);
        }
        else
        {
            MuteMusic.gameObject.SetActive(true);
            MuteMusicGray.gameObject.SetActive(false);
        }

        if (UserManager.Instance.User.MuteSound)
        {
            MuteSound.gameObject.SetActive(false);
            MuteSoundGray.gameObject.SetActive(true);
        }
        else
        {
            MuteSound.gameObject.SetActive(true);
            MuteSoundGray.gameObject.SetActive(false);
        }

        // Only an experiment value of 1 shows the tournament toggle; for any other value both On
        // and Off are hidden, otherwise TournamentsDisabled picks which one is shown.
        var userRand = UserManager.Instance.GetExperiment("TournamentsV2");
        QuickTournamentOn.gameObject.SetActive(userRand == 1 && !UserManager.Instance.User.TournamentsDisabled);
        QuickTournamentOff.gameObject.SetActive(userRand == 1 && UserManager.Instance.User.TournamentsDisabled);

        if (UserManager.Instance.User.QuickAutoSpin)
        {
            QuickSpinOnButton.gameObject.SetActive(true);
            QuickSpinOffButton.gameObject.SetActive(false);
        }
        else
        {
            QuickSpinOnButton.gameObject.SetActive(false);
            QuickSpinOffButton.gameObject.SetActive(true);
        }

        SaleSticker.gameObject.SetActive(SaleManager.Instance.ActiveSale != null);
        // PercentageDiscount is treated as a fraction, so 0.25 becomes "25%"; with no active sale
        // the label reads "0%" but the sticker is hidden.
        SalePercentageDiscount.text = string.Format("{0}%", SaleManager.Instance.ActiveSale != null ? SaleManager.Instance.ActiveSale.PercentageDiscount * 100 : 0);
        SalePercentageDiscount.Commit();
    }

    /// <summary>
    /// Visible rows are packed with no gaps because i only advances for shown rows. Example:
    /// outside the lobby rows sit at y 147, 92, 37 and so on; in the lobby the first shown row sits
    /// at 47 and the close button moves from 114 to 14.
    /// </summary>
    public void UpdateMenuRows()
    {
        float i = 0; 
        float menuAdjustment = 0;
        if(Source == MENU_SRC_LOBBY)
        {
            menuAdjustment = 100;
        }

        // add added offset to close button
        CloseButton.transform.localPosition = new Vector3(CloseButton.transform.localPosition.x, MenuCloseButtonStartingY - menuAdjustment, CloseButton.transform.localPosition.z);
        foreach (tk2dUIItem t in MenuRows)
        {
            // Any hide rule skips the positioning below, so a hidden row never takes a slot.
            if((t == MapButton || t == HelpButton || t == QuickSpinRow) && Source == MENU_SRC_LOBBY)
            {
                t.gameObject.SetActive(false);
                continue;
            }

            // These experiment checks match the toggles in UpdateButtonStates: the quick spin row
            // needs "QuickAutospin" equal to 1, the tournament row needs "TournamentsV2" equal to
            // 1.
            if(UserManager.Instance.GetExperiment("QuickAutospin") != 1 && t == QuickSpinRow)
            {
                t.gameObject.SetActive(false);
                continue;
            }

            if (UserManager.Instance.GetExperiment("TournamentsV2") != 1 && t == QuickTournamentRow)
            {
                t.gameObject.SetActive(false);
                continue;
            }

            t.gameObject.SetActive(true);
            Vector3 v = t.transform.localPosition;
            v.y = MenuButtonStartingY - i*MenuButtonHeight - menuAdjustment;
            t.transform.localPosition = v;
            i++;
        }
    }

    private void MuteMusic_OnClick()
    {
        UserManager.Instance.User.MuteMusic = !UserManager.Instance.User.MuteMusic;

        AudioSource[] audio = FindObjectsOfType<AudioSource>();

        // Listeners run after the flag has flipped, so they read the new mute value.
        if (OnSoundSettingsChanged != null)
        {
            OnSoundSettingsChanged.Invoke();
        }

        UpdateButtonStates();
    }

    private void MuteSound_OnClick()
    {
        UserManager.Instance.User.MuteSound = !UserManager.Instance.User.MuteSound;
        UpdateButtonStates();

        if (OnSoundSettingsChanged != null)
        {
            OnSoundSettingsChanged.Invoke();
        }
    }

	private void SupportButton_OnClick ()
	{
        RaiseClick(ClickAction.Support);
	}

	private void MapButton_OnClick()
    {
        RaiseClick(ClickAction.Map);
    }

    private void PurchaseButton_OnClick()
    {
        RaiseClick(ClickAction.Purchase);
    }

    private void HelpButton_OnClick()
    {
        RaiseClick(ClickAction.Help);
    }

    private void QuickTournamentButton_OnClick()
    {
        UserManager.Instance.User.TournamentsDisabled = !UserManager.Instance.User.TournamentsDisabled;
        if (OnTournamentSettingsChanged != null)
        {
            OnTournamentSettingsChanged.Invoke();
        }
        UpdateButtonStates();
    }

    private void QuickSpin_OnClick()
    {
        UserManager.Instance.User.QuickAutoSpin = !UserManager.Instance.User.QuickAutoSpin;
        UpdateButtonStates();
    }

    private void CloseButton_OnClick()
    {
        RaiseClick(ClickAction.Close);
    }

    /// <summary>
    /// The dialog is closed before subscribers are notified, so anything a handler opens comes
    /// after this dialog has started closing.
    /// </summary>
    private void RaiseClick(ClickAction action)
    {
        OnClose();

		if (OnClick != null) 
		{
			OnClick(this, new MenuEventArgs() {ClickAction = action});
		}
	}

	public void OnClose()
	{
		Close ();
	}
}

/// <summary>
/// Payload for MenuDialog.OnClick naming which navigation button was pressed.
/// </summary>
public class MenuEventArgs : EventArgs
{

	public MenuEventArgs() {}
	public ClickAction ClickAction { get; set; }
}
