/*
 * Shows a per-machine rating survey. Init picks the machine's card image and logs a view event.
 * The five radio tabs map to ratings 1 to 5, and the action button stays gray and unwired until a
 * rating is chosen. Submitting marks the machine as rated, grants the reward credits, saves the
 * user, logs stats, raises OnAward and closes; the X button instead stores the dismissal time and
 * closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using TranslationTools;

public class NPSDialog : DialogView
{
	public tk2dSlicedSprite Background;
	public tk2dSprite Image;
	public tk2dTextMesh TitleText;
	public TabSet RadioButtons;	
	public tk2dUIItem ActionButton;
	public tk2dUIItem XButton;
	public event System.Action OnAward;

	private System.Action ClickAction;
    private string MachineName;
    private double SpinCount;
	private int Rating;
	/// <summary>
	/// Default reward; Start replaces it with the configured NPSSurveyReward when that value is
	/// zero or more, so a negative setting keeps 3000.
	/// </summary>
	private double Reward = 3000;

	private void Start()
	{
		XButton.OnClick += XButton_Click;

        var b = ActionButton.GetComponent<GenericButton>();
        b.SetBackground("ui_button_chrome_gray");
		// set up radio button tabs
		RadioButtons.TabClick += OnRadioButtonsClicked;

        var reward = GameConfig.Instance.ManagedGameConfig.NPSSurveyReward;
        if (reward >= 0)
        {
            Reward = reward;
        }
	}

	public void Init(string machineName, double spinCount)
	{
        MachineName = machineName;
        SpinCount = spinCount;

        // A remote card takes precedence; if the map holds the key with a null texture, the image
        // is left as it is rather than falling back to the sprite.
        if (Util.RemoteLobbyCardMap.ContainsKey(MachineName))
        {
            Texture2D remoteCard = Util.RemoteLobbyCardMap[MachineName];
            if (remoteCard != null)
            {
                Tk2dUtil.SwitchToTexture(Image, remoteCard);
            }
        }
        else
        {
            Image.SetSprite(MachineName);
        }
        StatsManager.Instance.LogEvent("rateMachineDialogView", new Dictionary<string, object> { { "machine", MachineName } });
    }

	public void OnRadioButtonsClicked(object sender, TabEventArgs e)
	{
		OnRadioButtonClicked(e.Tab);
	}

	public void OnRadioButtonClicked(Tab tabClicked)
	{
		// Starts at 1, so a tab not among the first five positions counts as a rating of 1.
		int rating = 1;
		if (tabClicked == RadioButtons.Tabs[0]) rating = 1;
		else if (tabClicked == RadioButtons.Tabs[1]) rating = 2;
		else if (tabClicked == RadioButtons.Tabs[2]) rating = 3;
		else if (tabClicked == RadioButtons.Tabs[3]) rating = 4;
		else if (tabClicked == RadioButtons.Tabs[4]) rating = 5;
		Rating = rating;

        GenericButton b = ActionButton.GetComponent<GenericButton>();
        // The gray background marks the not-yet-enabled state: the first rating subscribes
        // ActionButton_Click and turns the button yellow, so later rating changes do not add the
        // handler again.
        if (b.BackgroundId == "ui_button_chrome_gray")
        {
            // set up action button
            ActionButton.OnClick += ActionButton_Click;
            b.SetBackground("ui_button_chrome_yellow");
        }
	}

	private void XButton_Click()
	{
        User user = UserManager.Instance.User;
        // Stored as seconds elapsed from DateTime.MinValue to the current UTC time.
        user.SetResource("NPSDismissedTime", (DateTime.UtcNow.Subtract(DateTime.MinValue)).TotalSeconds);

        StatsManager.Instance.LogEvent("rateMachineDialogCancel", new Dictionary<string, object> { { "machine", MachineName } });
		// close dialog
		OnClose();
	}

	private void ActionButton_Click()
	{
        User user = UserManager.Instance.User;
        // Named from the machine plus "_NPSRated", so the rated marker is kept separately for each
        // machine.
        user.UpdateResource(new Resource { Name = MachineName + "_NPSRated", Count = 1 });
        UserManager.Instance.User.Credits += Reward;
        UserManager.Instance.Save(true);

        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "npsSurvey", Reward);

		StatsManager.Instance.LogEvent("rateMachineDialogCompleted", new Dictionary<string, object> { { "rating", Rating }, { "machine", MachineName } , {"spinsPriorToReview", SpinCount}});
		// dispatch event

		if (OnAward != null) OnAward();
        
		// Coin effects play only when a lobby behaviour exists in the scene; elsewhere the credits
		// are still granted without them.
		LobbyBaseBehaviour lob = (LobbyBaseBehaviour)FindObjectOfType(typeof(LobbyBaseBehaviour)); 
		if(lob) 
        {
			lob.EmitCoinDoobers();
		} 

		// close the dialog.
		OnClose();
	}

	private void OnClose()
	{
		Close();
	}
}
