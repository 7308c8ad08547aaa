/*
 * Fills a tk2d scroll area with one cell per received Facebook request, plus an optional rocket
 * gift cell at the top, and lets the player claim every gift with one button. Start reads the gift
 * config that the accept-all click later uses for sending gifts back. Populate stores the caller's
 * callbacks, lays out the cells and shows the total reward. The accept-all click grants one
 * BasicGift per request cell and for the rocket, deletes each request, saves, logs stats, may send
 * a gift back to senders, then invokes the send callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using Parse;

public class FBGiftInbox : MonoBehaviour 
{
	public tk2dUIItem AcceptAllButton;
	public tk2dUIToggleButton SendGiftsToggle;
	public tk2dTextMesh TotalReward;

	public tk2dUIScrollableArea 	ScrollArea;
	public FBGiftCell        		GiftCellPrefab;
	public RocketGiftCell   		RocketGiftCellPrefab;

	private List<FBGiftCell>		GiftCells;
	/// <summary>
	/// Vertical spacing in local units between rows, so row k sits at y = -60 * k.
	/// </summary>
	private static int				CellSpaceY = 60;

	private Action					OnSendGifts;
	private Action<int>				OnOpenGift;
	private FacebookGiftConfig 		Config;
	private OpenGraphGift			GiftConfig;
	
	public  GameObject				Loading;
	
	void Start()
	{
		if (AcceptAllButton != null)
		{
			AcceptAllButton.OnClick += AcceptAllButton_OnClick;
		}

		Config = PlatformConstants.GetConfig<FacebookGiftConfig>();
		// A missing config or an empty gift list leaves GiftConfig null, which only disables the
		// gift-back step in AcceptAllButton_OnClick.
		if(Config == null)
		{
			Debug.LogWarning("FacebookGiftConfig not defined. Unable to send gifts");
		}
		else if(Config.Gifts != null && Config.Gifts.Count > 0) // take the first gift config for now
		{
			GiftConfig = Config.Gifts[0];
		}
	}
	
	/// <summary>
	/// Resets the total, greys out the button and shows the loading indicator before destroying the
	/// request cells; Populate hides the indicator again once it has built new cells.
	/// </summary>
	public void ClearDisplay()
	{
		// clear out gift count
		TotalReward.text = "0";
		EnableAcceptAllButton(false);
		
		if(Loading != null)
		{
			Loading.SetActive(true);
		}

		// delete all 
		if(GiftCells == null || GiftCells.Count == 0)
		{
			return;
		}

		foreach(FBGiftCell cell in GiftCells)
		{
			Destroy(cell.gameObject);
		}
	}

	public void Populate(List<FBRequest> requests, List<FBUser> friends, System.Action onSendGifts, Action<int> onOpenGift)
	{
		// Each failed precondition still invokes onSendGifts so the caller's flow goes on, but the
		// callbacks are not stored and nothing is drawn.
		if(GiftCellPrefab == null)
		{
			Debug.LogError("GiftCellPrefab not defined in FacebookGiftDialog");
			if(onSendGifts != null)
			{
				onSendGifts();
			}
			return;
		}
		
		if(RocketGiftCellPrefab == null)
		{
			Debug.LogError("RocketGiftCellPrefab not defined in FacebookGiftDialog");
			if(onSendGifts != null)
			{
				onSendGifts();
			}
			return;
		}
		
		if(ScrollArea == null || ScrollArea.contentContainer == null)
		{
			Debug.LogError("ContentContainer for the scroll area is invalid");
			if(onSendGifts != null)
			{
				onSendGifts();
			}
			return;
		}
	
		if(friends == null)
		{
			if(onSendGifts != null)
			{
				onSendGifts();
			}
			return;
		}

		// Clearing happens only after every check passes, so an early return leaves the previous
		// cells in place.
		ClearDisplay();
		OnSendGifts = onSendGifts;
		OnOpenGift = onOpenGift;

		GiftCells = new List<FBGiftCell>();
		
		bool requestGifts = requests != null && requests.Count > 0;
		bool rocketGift = UserManager.Instance.CanGetGiftFromRocket();
		// The rocket cell takes row 0, so request cells shift down one row; with the rocket,
		// request 0 sits at y = -60 and request 2 at y = -180.
		int offset = (rocketGift ? 1 : 0);
		
		if(rocketGift)
		{
			RocketGiftCell cell = GameObject.Instantiate(RocketGiftCellPrefab, Vector3.zero, Quaternion.identity) as RocketGiftCell;
			if(cell != null)
			{
				cell.transform.parent = ScrollArea.contentContainer.transform;
				cell.transform.localPosition = Vector3.zero;
				
				cell.Populate(null, null);
			}
			else
			{
				// If the rocket cell cannot be created, it is dropped from both the layout and the
				// total.
				rocketGift = false;
				offset = 0;
			}
		}

		if(requestGifts)
		{
			for(int i = 0; i < requests.Count; i++)
			{
				// create a game object for each request
				string fromId = requests[i].From.Id;
				
				FBGiftCell cell = GameObject.Instantiate(GiftCellPrefab, Vector3.zero, Quaternion.identity) as FBGiftCell;
				if(cell == null)
				{
					// A skipped request still uses its index i, so its row stays empty, and the
					// total below still counts it through requests.Count.
					continue;
				}
	
				cell.transform.parent = ScrollArea.contentContainer.transform;
				cell.transform.localPosition = new Vector3(0, (i + offset) * -CellSpaceY);
	
				// theFriend is null when the sender is not in the friends list, and the cell
				// receives that null.
				FBUser theFriend = friends.FirstOrDefault(f => f.Id == fromId);
				cell.Populate(requests[i], theFriend);
				
				GiftCells.Add(cell);
			}
		}
		
		if(TotalReward != null)
		{
			// Total equals (rocket + request count) times the BasicGift count; a rocket plus 3
			// requests with a count of 50 shows 200.
			int count = rocketGift ? 1 : 0;
			if(requests != null)
			{
				count += requests.Count;
			}
			TotalReward.text = Util.CreditFormat(count * (int)UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count, false, false, Util.DecimalFormat.NoDecimals);
		}
		
		if(Loading != null)
		{
			Loading.SetActive(false);
		}
		EnableAcceptAllButton(true);
		// Measured after every cell is parented so the scroll range covers all rows.
		ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
	}

	private void AcceptAllButton_OnClick()
	{
		// make sure we have gifts to accept!
		if(!UserManager.Instance.CanGetGiftFromRocket() && (GiftCells == null || GiftCells.Count == 0))
		{
			return;
		}

		// generate the friend list
		List<string> friendIds = new List<string>();
		int numClaimed = 0;
		if(GiftCells != null)
		{
			// Iterates over a copy so changes to GiftCells during the loop cannot break the
			// enumeration.
			List<FBGiftCell> copy = new List<FBGiftCell>(GiftCells);
			foreach(FBGiftCell cell in copy)
			{
				FBRequest request = cell.Request;
				// Cells without a request grant nothing and add no recipient.
				if(request == null)
				{
					continue;
				}
				
				if(request.From != null && !string.IsNullOrEmpty(request.From.Id))
				{
					friendIds.Add(request.From.Id);
				}
	
				// give me some fucking gift!
				UserManager.Instance.User.UpdateResource(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift"));
				numClaimed ++;
				
				// delete the request
				FacebookManager.Instance.DeleteRequest(request.Id);
			}
		}
		
		// save the user data
		UserManager.Instance.Save(true);
		
		if(OnOpenGift != null)
		{
			OnOpenGift(0);
		}

		// send analytics
		StatsManager.Instance.LogEvent("acceptGiftsCollectAll", new Dictionary<string, object>{{"giftBackToggle", SendGiftsToggle.IsOn ? 1 : 0}, {"friendIds", friendIds}, {"giftFromRocket", UserManager.Instance.CanGetGiftFromRocket()}}, false, 0, false, friendIds.Count + (UserManager.Instance.CanGetGiftFromRocket() ? 1 : 0));

		// The analytics call above queries rocket eligibility before this claim, so its rocket
		// flag shows the state at the time of the click.
		if(UserManager.Instance.CanGetGiftFromRocket())
		{
			numClaimed++;
			UserManager.Instance.User.UpdateResource(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift"));
			UserManager.Instance.ClaimedGiftFromRocket();
		}
		
		// numClaimed counts request cells with a request plus the rocket, multiplied by the
		// BasicGift count for the inflow stat.
		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "GiftAccept", numClaimed * (int)UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count);

		// send a gift back if the toggle is on
		if(SendGiftsToggle.IsOn && friendIds.Count > 0 && GiftConfig != null)
		{ // validate none of the gifts are being sent to people we were just sent a gift from within a day
			// Several requests from one sender collapse into one recipient.
			string[] recipientIds = friendIds.Distinct().ToArray();

			

			// Drops entries at least a day old, so the filter below only blocks friends who were
			// sent a gift within the last day.
			UserManager.Instance.User.PendingGiftSends = UserManager.Instance.User.PendingGiftSends
				.Where(pair => Util.DaysSinceDate(pair.Value, false) < 1) // only select pending sends which have been in the last day
				.ToDictionary(
					pair => pair.Key,
					pair => pair.Value
				);

			string[] validFriends = recipientIds.Where( id => !UserManager.Instance.User.PendingGiftSends.ContainsKey(id) ).ToArray();
			if(validFriends.Length > 0)
			{ // register the pending send gift before sending it!
				// Timestamps are written only inside the callback passed to SendGift, so a friend
				// is recorded as pending only once that callback runs.
				FacebookManager.Instance.SendGift(
					GiftConfig.ObjectId,
					GiftConfig.Message,
					validFriends,
					GiftConfig.Title,
					GiftConfig.Data,
					() =>
					{ // add the pending gifts to the user data
						foreach(string id in validFriends)
						{
							UserManager.Instance.User.PendingGiftSends[id] = DateTime.Now;
						}
					}
				);
			}
		}
		
		if(OnSendGifts != null)
		{
			OnSendGifts();
		}
	}

	/// <summary>
	/// Turns the collider off to block clicks and swaps the sprite between green and gray to match.
	/// </summary>
	public void EnableAcceptAllButton(bool enable)
	{
		string btnIdle = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";

		AcceptAllButton.GetComponent<Collider>().enabled = enable;
		tk2dSlicedSprite uiSpriteButtonIdle = AcceptAllButton.GetComponentInChildren<tk2dSlicedSprite>();
		
		if ( uiSpriteButtonIdle )
		{
			uiSpriteButtonIdle.SetSprite(btnIdle); // change the sprite
		}
	
	}
}
