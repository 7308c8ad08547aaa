/*
 * Dialog asking the player to log in with Facebook: OK runs OnLoginFacebook and closes, while the
 * close button may first queue an email request dialog. Init lifts the Facebook button's sorting
 * order to 2, and Close restores the value saved in Start and clears the callback so a later click
 * cannot run a stale one.
 */
using System;
using UnityEngine;

public class FBLoginPrompt : DialogView 
{
	public tk2dTextMesh DescriptionText;
	public tk2dUIItem OkButton;
	public tk2dUIItem CloseButton;
	public tk2dSprite FacebookButton;

	/// <summary>
	/// Facebook button's sorting order as captured in Start, restored by Close.
	/// </summary>
	private int SortingOrder;

	public Action OnLoginFacebook {get;set;}
	
	void Start()
	{
		if (OkButton != null)
		{
			OkButton.OnClick += OkButton_OnClick;
		}
		
		if (CloseButton != null)
		{
			CloseButton.OnClick += CloseButton_OnClick;
		}

		if(FacebookButton != null)
		{
			SortingOrder = FacebookButton.SortingOrder;
		}
	}

	public void Init()
	{	
		if(FacebookButton != null)
		{
			FacebookButton.SortingOrder = 2;
		}
	}

	void CloseButton_OnClick()
	{
		// show email login if needed
		UILogic ui = PersistedLogicManager.Instance.UI;
		if(ui != null)
		{
			Engine.Resource emailResource = UserManager.Instance.User.GetResource("EmailRequestShow");

			bool passedTimer = false;
			// The timer passes when the email request was never shown or was last shown at least a
			// day ago.
			if(!UserManager.Instance.User.SaleTimestamps.ContainsKey("EmailRequestShow") || Util.DaysSinceDate(UserManager.Instance.User.SaleTimestamps["EmailRequestShow"], false) >= 1)
			{ // always good to launch
				passedTimer = true;
			}

			// check user identity first
			bool alreadyIdentified = !string.IsNullOrEmpty(UserManager.Instance.User.Stats.RegisteredEmail) || UserManager.Instance.User.IsFBUser;
			// Queued only for a player with neither an email nor a Facebook identity, with the
			// timer passed, the experiment on, fewer than 2 queued dialogs and fewer than 3 prior
			// showings; a count of 2 allows one last showing.
			if(!alreadyIdentified && passedTimer && UserManager.Instance.GetExperiment("EmailRequest") > 0 && ui.DialogManager.GetQueuedDialogs().Count < 2 && emailResource.Count < 3)
			{
				EmailRequest emailRequest = ui.DialogManager.CreateDialog<EmailRequest>("EmailRequest");
				ui.DialogManager.Queue(emailRequest, false);
				
				// update showcount
				UserManager.Instance.User.SetResource(emailResource.Name, emailResource.Count + 1);
				UserManager.Instance.User.SaleTimestamps["EmailRequestShow"] = DateTime.Now;
			}
		}
		
		Close();
	}

	void OkButton_OnClick()
	{
		if(OnLoginFacebook != null)
		{
			OnLoginFacebook();
		}	
		Close();
	}
	
	public override void Close ()
	{
		if(FacebookButton != null)
		{
			FacebookButton.SortingOrder = SortingOrder;
		}
				
		OnLoginFacebook = null;
		base.Close();
	}
}
