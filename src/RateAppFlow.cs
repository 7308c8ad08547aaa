/*
 * Runs the in-game rating prompt. TryFire decides whether to queue a star-rating dialog. A
 * five-star answer then queues a request dialog that opens the configured store URL, and any lower
 * answer queues a feedback dialog that starts a support email. The child dialogs' close and accept
 * paths end in Close, which clears IsOpen and raises OnClose for the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class RateAppFlow : MonoBehaviour
{
	// Prefabs
	public FlyupText FlyupTextPrefab;
	
	public bool ShouldFireOnLobbyLoad;
	public bool IsOpen;
	
	/// <summary>
	/// Kept so TryFire can keep reporting true while the star dialog is still active in the scene.
	/// </summary>
	RateAppDialog rateAppDialogInstance;

	public event Action OnCreditUpdate;
	public event Action OnClose;
	
	void Start ()
	{
		ShouldFireOnLobbyLoad = false;
		IsOpen = false;
	}
	
	private void RateAppRequest_OnOKButton()
	{
		// Only accepting the store request stamps this date; TryFire then waits more than 11 days
		// before asking again.
		UserManager.Instance.User.SetDate("LastRatingDate", DateTime.UtcNow);
		
		StatsManager.Instance.LogEvent("reviewRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
		
		RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();
		if (config != null)
		{
			Application.OpenURL(config.Url);
		}
		
		Close();
	}
	
	private void RateAppFeedback_OnOKButton()
	{
		StatsManager.Instance.LogEvent("emailFeedbackRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
		
		UserManager.Instance.InvokeSupportEmail("RateApp");
		
		Close();
	}
	
	
	private void RateAppDialog_OnStar(int rating)
	{
		var stats = StatsManager.Instance.BuildPlayerStateStats();
		stats["starRating"] = rating.ToString();
		StatsManager.Instance.LogEvent("rateDialogStarClicked", stats);
		
		// Only a full five stars leads to the store review; ratings 1 to 4 go to the feedback
		// email path instead.
		if (rating == 5)
		{
			StatsManager.Instance.LogEvent("reviewRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());
			
			UILogic uiLogic = (UILogic) FindObjectOfType(typeof(UILogic));
			RateAppRequest rateAppDialog = uiLogic.DialogManager.CreateDialog<RateAppRequest>("RateAppRequest");
			rateAppDialog.OnClose += Close;
			rateAppDialog.OnOKButton += RateAppRequest_OnOKButton;
			uiLogic.DialogManager.Queue(rateAppDialog, false);
		}
		else
		{
			StatsManager.Instance.LogEvent("emailFeedbackRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());
			
			UILogic uiLogic = (UILogic) FindObjectOfType(typeof(UILogic));
			RateAppFeedback rateAppDialog = uiLogic.DialogManager.CreateDialog<RateAppFeedback>("RateAppFeedback");
			rateAppDialog.OnClose += Close;
			rateAppDialog.OnOKButton += RateAppFeedback_OnOKButton;
			uiLogic.DialogManager.Queue(rateAppDialog, false);
		}

		UserManager.Instance.Save(true);
		
		// Raised after every star click, once the user data is saved, whichever follow-up dialog
		// was queued.
		if (OnCreditUpdate != null) 
		{
			OnCreditUpdate();
		}
	}
	
	private void Close()
	{
		IsOpen = false;
		
		if (OnClose != null)
		{
			OnClose ();
		}
	}
	
	
	public bool TryFire(double winMultiplier)
	{
		// All three gates must pass, for example a 12x win, no rating date or one 12 days old, and
		// 3 or more session days. The session counter is then reset to zero, so the next prompt
		// needs another 3.
		if (winMultiplier >= 10.0)
		{
			DateTime? ratingDate = UserManager.Instance.User.GetDate("LastRatingDate");
			if (!ratingDate.HasValue || (DateTime.UtcNow - ratingDate.Value).TotalDays > 11.0)
			{
				Resource resSession = UserManager.Instance.User.GetResource("RatingSessionDays");
				if (resSession.Count >= 3.0)
				{
					IsOpen = true;
					
					resSession.Count = 0.0;
					
					UILogic uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
					rateAppDialogInstance = uiLogic.DialogManager.CreateDialog<RateAppDialog>("RateAppDialog");
					rateAppDialogInstance.OnClose += Close;
					rateAppDialogInstance.OnStar += RateAppDialog_OnStar;
					uiLogic.DialogManager.Queue(rateAppDialogInstance, false);
						
					StatsManager.Instance.LogEvent("rateDialogView", StatsManager.Instance.BuildPlayerStateStats());
					
					return true;
				}
				
			}
		}
		
		// Also true while an earlier star dialog is still showing, so a caller treats the flow as
		// busy even when nothing new was queued.
		if (rateAppDialogInstance != null && rateAppDialogInstance.gameObject.activeInHierarchy)
		{
			return true;
		}
		
		return false;
	}
}
