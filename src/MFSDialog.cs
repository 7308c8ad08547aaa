/*
 * Fills a scrolling list with friend cells for one of two tabs, friends who play (for gifts) or
 * friends who don't (for invites), and sends app requests to the checked ones. Init clears all
 * state and asks FacebookManager for both friend lists, the second request nested in the first's
 * callback. Until both lists arrive, AppFriends stays null, which keeps Update and the tab buttons
 * from rebuilding. Before each rebuild, the cells' checkbox states are copied into Selection by
 * friend id, so ticks survive searches and tab switches. A successful send stamps the time for
 * each friend on the user and saves, which hides those friends from their tab for a day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Engine;

/// <summary>
/// The multi-friend selector of FBGiftDialog: lists the Facebook friends who play (to send gifts to) and
/// those who don't (to invite), lets the player search and pick them and sends them app requests.
/// </summary>
public class MFSDialog : MonoBehaviour
{
	public const string InviteMessage = "Come play Multispin Slots with me and get free credits!";
	public const string InviteTitle = "Play Multispin Slots";
	public const string InviteData = "{\"type\":\"invite\"}";

	/// <summary>
	/// Vertical distance between cells: cell i sits at y = -60 * i, so the third cell (i = 2) is at
	/// -120.
	/// </summary>
	private const int CellSpaceY = 60;

	public tk2dUITextInput SearchBox;
	public tk2dUIScrollableArea ScrollArea;
	public FBFriendCell FriendCellPrefab;

	public tk2dUIItem GiftTabButton;
	public tk2dUIItem InviteTabButton;
	public tk2dUIItem SelectAllButton;
	public tk2dUIItem SendButton;

	public tk2dTextMesh MessageText;
	public GameObject Loading;

	/// <summary>
	/// Null from Init until both friend lists arrive; Update and ShowTab test it so nothing is
	/// rebuilt before then.
	/// </summary>
	private List<FBUser> AppFriends;
	private List<FBUser> NonAppFriends;
	private List<FBFriendCell> Cells = new List<FBFriendCell>();
	/// <summary>
	/// Checkbox state by friend id, kept across rebuilds; an id with no entry counts as checked, so
	/// every friend starts selected.
	/// </summary>
	private Dictionary<string, bool> Selection = new Dictionary<string, bool>();

	private bool ShowingInvites;
	/// <summary>
	/// Search text last applied; Update compares against it each frame, so the list is rebuilt only
	/// when the text changes.
	/// </summary>
	private string LastSearch = string.Empty;
	/// <summary>
	/// Set by Init from the first configured gift; while it is null, Send logs a warning and sends
	/// nothing.
	/// </summary>
	private OpenGraphGift GiftConfig;

	void Start()
	{
		if (GiftTabButton != null)
		{
			GiftTabButton.OnClick += GiftTabButton_OnClick;
		}
		if (InviteTabButton != null)
		{
			InviteTabButton.OnClick += InviteTabButton_OnClick;
		}
		if (SelectAllButton != null)
		{
			SelectAllButton.OnClick += SelectAllButton_OnClick;
		}
		if (SendButton != null)
		{
			SendButton.OnClick += SendButton_OnClick;
		}
	}

	void Update()
	{
		// A null box or null text counts as an empty search.
		string search = SearchBox != null && SearchBox.Text != null ? SearchBox.Text : string.Empty;
		if (search != LastSearch)
		{
			LastSearch = search;
			if (AppFriends != null)
			{
				Refresh();
			}
		}
	}

	public void Init()
	{
		FacebookGiftConfig config = PlatformConstants.GetConfig<FacebookGiftConfig>();
		if (config != null && config.Gifts != null && config.Gifts.Count > 0)
		{
			GiftConfig = config.Gifts[0];
		}

		if (SearchBox != null)
		{
			SearchBox.Text = string.Empty;
		}
		LastSearch = string.Empty;
		// Forgetting earlier ticks and nulling AppFriends starts the dialog over in its loading
		// state and blocks rebuilds until the new lists arrive.
		Selection.Clear();
		AppFriends = null;
		NonAppFriends = null;
		ClearCells();
		ShowMessage(string.Empty);
		if (Loading != null)
		{
			Loading.SetActive(true);
		}

		// The non-app request is made only inside the app-friends callback, so both lists are in
		// hand when the inner callback runs.
		FacebookManager.Instance.GetAppFriends((appFriends) => {
			FacebookManager.Instance.GetNonAppFriends((nonAppFriends) => {
				// A destroyed Unity object compares equal to null, so this stops the callback from
				// touching a dialog that was closed while waiting.
				if (this == null)
				{
					return;
				}
				AppFriends = appFriends ?? new List<FBUser>();
				NonAppFriends = nonAppFriends ?? new List<FBUser>();
				// Opens on the invite tab only when there is no one to gift but someone to invite;
				// otherwise it opens on the gift tab.
				ShowingInvites = GiftableFriends().Count == 0 && InvitableFriends().Count > 0;
				if (Loading != null)
				{
					Loading.SetActive(false);
				}
				Refresh();
			});
		});
	}

	private void GiftTabButton_OnClick()
	{
		ShowTab(false);
	}

	private void InviteTabButton_OnClick()
	{
		ShowTab(true);
	}

	private void ShowTab(bool invites)
	{
		// Ignored before the lists load and when that tab is already showing.
		if (AppFriends == null || ShowingInvites == invites)
		{
			return;
		}
		KeepSelection();
		ShowingInvites = invites;
		Refresh();
	}

	/// <summary>
	/// Friends who play and haven't been sent a gift in the last day.
	/// </summary>
	private List<FBUser> GiftableFriends()
	{
		Dictionary<string, DateTime> pending = UserManager.Instance.User.PendingGiftSends;
		// A friend stays giftable when there is no pending record, no id to look it up by, or the
		// last send was at least one day ago by Util.DaysSinceDate.
		return AppFriends.Where(f => pending == null || f.Id == null || !pending.ContainsKey(f.Id) || Util.DaysSinceDate(pending[f.Id], false) >= 1).ToList();
	}

	/// <summary>
	/// Friends who don't play and haven't been invited in the last day.
	/// </summary>
	private List<FBUser> InvitableFriends()
	{
		Dictionary<string, FBFriend> known = UserManager.Instance.User.FBFriends;
		FBFriend friend;
		// For each friend, TryGetValue fills friend just before its LastInvite is read; a missing
		// record or a null LastInvite keeps the friend invitable.
		return NonAppFriends.Where(f => known == null || f.Id == null || !known.TryGetValue(f.Id, out friend) || friend.LastInvite == null
			|| (DateTime.UtcNow - friend.LastInvite.Value).TotalDays >= 1).ToList();
	}

	private void Refresh()
	{
		// Must come before ClearCells, because once the cells are destroyed their ticks are lost.
		KeepSelection();
		ClearCells();

		List<FBUser> friends = ShowingInvites ? InvitableFriends() : GiftableFriends();
		// Nameless friends are dropped first; the throwaway FBUser exists only to run
		// SearchFriends with LastSearch over the remaining list.
		friends = new FBUser { Friends = friends.Where(f => f.Name != null).ToList() }.SearchFriends(LastSearch);

		if (FriendCellPrefab != null && ScrollArea != null && ScrollArea.contentContainer != null)
		{
			for (int i = 0; i < friends.Count; i++)
			{
				FBUser friend = friends[i];
				FBFriendCell cell = GameObject.Instantiate(FriendCellPrefab, Vector3.zero, Quaternion.identity) as FBFriendCell;
				if (cell == null)
				{
					continue;
				}
				cell.transform.parent = ScrollArea.contentContainer.transform;
				cell.transform.localPosition = new Vector3(0, i * -CellSpaceY);
				cell.gameObject.SetActive(true);
				// The cell's own button sends to this one friend through Send; friend is a fresh
				// local for each iteration, so each cell captures its own.
				cell.Populate(friend, () => Send(new List<FBUser> { friend }), ShowingInvites);

				bool selected;
				if (cell.Checkbox != null)
				{
					// A friend with no stored state starts checked, while a stored false keeps the
					// box unchecked; a null id is looked up as the empty string.
					cell.Checkbox.IsOn = !Selection.TryGetValue(friend.Id ?? string.Empty, out selected) || selected;
				}
				Cells.Add(cell);
			}
			// Scrolls back to the top and has the area measure the new cells.
			ScrollArea.Value = 0;
			ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
		}

		// The message is picked in order: results shown, then a search that matched nobody, then
		// an empty invite tab, then all gifts already sent today, then no playing friends at all.
		if (friends.Count > 0)
		{
			ShowMessage(string.Empty);
		}
		else if (!string.IsNullOrEmpty(LastSearch))
		{
			ShowMessage("No friends match \"" + LastSearch + "\"");
		}
		else if (ShowingInvites)
		{
			ShowMessage("No friends left to invite");
		}
		else if (AppFriends.Count > 0)
		{
			ShowMessage("You have sent gifts to all your friends today");
		}
		else
		{
			ShowMessage("None of your friends play yet. Invite them!");
		}
		// With no cells, Send and Select All are greyed out and stop taking clicks.
		EnableButton(SendButton, Cells.Count > 0);
		EnableButton(SelectAllButton, Cells.Count > 0);
	}

	private void SelectAllButton_OnClick()
	{
		// Toggles as a group: if any cell is unchecked, all become checked; otherwise all are
		// unchecked.
		bool select = Cells.Any(c => !c.IsChecked());
		foreach (FBFriendCell cell in Cells)
		{
			if (cell.Checkbox != null)
			{
				cell.Checkbox.IsOn = select;
			}
		}
		// Records the new ticks at once, so a rebuild before the next change keeps them.
		KeepSelection();
	}

	private void SendButton_OnClick()
	{
		List<FBUser> picked = Cells.Where(c => c.IsChecked() && c.User != null).Select(c => c.User).ToList();
		if (picked.Count == 0)
		{
			ShowMessage("Pick the friends to send to");
			return;
		}
		Send(picked);
	}

	private void Send(List<FBUser> friends)
	{
		if (friends.Count == 0)
		{
			return;
		}
		if (GiftConfig == null)
		{
			Debug.LogWarning("FacebookGiftConfig not defined. Unable to send gifts");
			return;
		}

		// Captured now, so the callback records the send against the tab that was showing, even if
		// the player switches tabs before it returns.
		bool invites = ShowingInvites;
		// Empty ids are dropped and duplicates merged; ids a, a and "" give a single request to a.
		string[] ids = friends.Select(f => f.Id).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToArray();
		if (ids.Length == 0)
		{
			return;
		}

		StatsManager.Instance.LogEvent(invites ? "sendInvitesDialogSend" : "sendGiftsDialogSend", new Dictionary<string, object>() {
			{ "friendIds", ids.ToList() },
			{ "amount", ids.Length }
		});

		// Invites reuse the gift's ObjectId but carry the invite message, title and data; gifts
		// take all four fields from GiftConfig.
		FacebookManager.Instance.SendGift(
			GiftConfig.ObjectId,
			invites ? InviteMessage : GiftConfig.Message,
			ids,
			invites ? InviteTitle : GiftConfig.Title,
			invites ? InviteData : GiftConfig.Data,
			() => {
				// Runs when FacebookManager calls back; it updates and saves the user record even
				// if the dialog is gone.
				User user = UserManager.Instance.User;
				foreach (string id in ids)
				{
					if (invites)
					{
						FBFriend friend;
						// A friend not yet known is added to FBFriends, with names taken from the
						// list that was sent, so the invite time has a place to be kept.
						if (!user.FBFriends.TryGetValue(id, out friend))
						{
							FBUser fbUser = friends.FirstOrDefault(f => f.Id == id);
							friend = new FBFriend { ID = id, Name = fbUser != null ? fbUser.Name : null, FirstName = fbUser != null ? fbUser.FirstName : null };
							user.FBFriends[id] = friend;
						}
						friend.LastInvite = DateTime.UtcNow;
					}
					else
					{
						if (user.PendingGiftSends == null)
						{
							user.PendingGiftSends = new Dictionary<string, DateTime>();
						}
						// Send time that GiftableFriends reads back to hide this friend for a day.
						user.PendingGiftSends[id] = DateTime.Now;
					}
				}
				UserManager.Instance.Save(true);

				// The rebuild drops the friends just sent to; the message is set afterwards
				// because Refresh writes its own.
				if (this != null)
				{
					Refresh();
					ShowMessage((invites ? "Invites" : "Gifts") + " sent to " + ids.Length + (ids.Length == 1 ? " friend" : " friends"));
				}
			});
	}

	private void KeepSelection()
	{
		foreach (FBFriendCell cell in Cells)
		{
			if (cell != null && cell.User != null && !string.IsNullOrEmpty(cell.User.Id))
			{
				// Friends without an id are not remembered, so their cells fall back to checked
				// after a rebuild.
				Selection[cell.User.Id] = cell.IsChecked();
			}
		}
	}

	private void ClearCells()
	{
		foreach (FBFriendCell cell in Cells)
		{
			if (cell != null)
			{
				// Deactivated at once because Destroy takes effect only at the end of the frame.
				cell.gameObject.SetActive(false);
				Destroy(cell.gameObject);
			}
		}
		Cells.Clear();
	}

	private void ShowMessage(string message)
	{
		if (MessageText == null)
		{
			return;
		}
		MessageText.text = message;
		// An empty message hides the text object.
		MessageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
	}

	private static void EnableButton(tk2dUIItem button, bool enable)
	{
		if (button == null)
		{
			return;
		}
		// Disabling the collider stops clicks; the sprite swap shows the state.
		Collider collider = button.GetComponent<Collider>();
		if (collider != null)
		{
			collider.enabled = enable;
		}
		tk2dSlicedSprite sprite = button.GetComponentInChildren<tk2dSlicedSprite>();
		if (sprite != null)
		{
			sprite.SetSprite(enable ? "ui_button_chrome_green" : "ui_button_chrome_gray");
		}
	}
}
