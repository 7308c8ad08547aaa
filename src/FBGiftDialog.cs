/*
 * Switches between the gift inbox and the send-gift friend selector in Mfs. Init fetches gift
 * requests and shows the selector when there are none and no rocket gift is available. Otherwise
 * it fills the inbox with the requests and the user's friends. The inbox's send action switches to
 * the selector, and Close logs which panel was open when the dialog was cancelled.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using Engine;
using Engine.Prediction;
using Engine.Game;
using Engine.Graphics;
using Engine.Input;

using Engine.Interface;

/// <summary>
/// FBGiftDialog holds the UI to send and recieve gifts from FBRequests.
/// </summary>
public class FBGiftDialog : DialogView {
    public MFSDialog Mfs;
    public FBGiftInbox Inbox;

    /// <summary>
    /// The method to call when we have opened a gift
    /// </summary>
    private Action<int> OnGiftOpened;

	// Use this for initialization
	public void Start () {
        // Creates the user's pending gift send table if it was never set.
        if (UserManager.Instance.User.PendingGiftSends == null) {
            UserManager.Instance.User.PendingGiftSends = new Dictionary<string, DateTime>();
        }
	}
    
    public void Init(Action<int> onGiftOpened) {
        this.OnGiftOpened = onGiftOpened;

        // ONLY GET ACTIVE REQUESTS
        FacebookManager.Instance.GetRequests((requests) => {

            // A null result counts as no requests, so the count check and Populate work on an
            // empty list.
            if (requests == null) {
                requests = new List<FBRequest>();
            }


            if(!UserManager.Instance.CanGetGiftFromRocket() && requests.Count == 0) {
				MFSOpenStats();
				this.Inbox.gameObject.SetActive(false);
				this.Mfs.gameObject.SetActive(true);
				this.Mfs.Init();
            } else {                
                this.Inbox.gameObject.SetActive(true);

                this.Inbox.ClearDisplay();

                StatsManager.Instance.QuickEvent("acceptGiftsDialogView");

                // When friends are not loaded yet, the inbox is filled after the remote or cached
                // user arrives; the Inbox check covers the dialog being destroyed meanwhile.
                if (FacebookManager.Instance.LocalUser == null || FacebookManager.Instance.LocalUser.Friends == null) {
                    FacebookManager.Instance.LoadRemoteOrCachedUser((user) => {
                        if (this.Inbox != null && user != null) {
                            this.Inbox.Populate(requests, user.Friends, this.OnSendGift, this.OnGiftOpened);
                        }
                    });
                } else {
                    this.Inbox.Populate(requests, FacebookManager.Instance.LocalUser.Friends, this.OnSendGift, this.OnGiftOpened);
                }

                this.Mfs.gameObject.SetActive(false);
            }
        }, true);
    }

    private void MFSOpenStats() {
        // The two friend lists load in sequence, and the event is logged only after both arrive,
        // with friend ids under playingfriends and suggestedFriends.
        FacebookManager.Instance.GetAppFriends((appFriends) => {
            FacebookManager.Instance.GetNonAppFriends((nonAppFriends) => {
                StatsManager.Instance.LogEvent("sendGiftsDialogView", new Dictionary<string, object>() {
                            { "playingfriends", appFriends.Select(f => f.Id).ToList() },
                            { "suggestedFriends", nonAppFriends.Select(f => f.Id).ToList() }
                        });
            });
        });
    }

    private void OnSendGift() {
        MFSOpenStats();
        this.Inbox.gameObject.SetActive(false);
        this.Mfs.gameObject.SetActive(true);
        this.Mfs.Init();
    }

    public override void Close() {
        // Releases the search box while the on-screen keyboard is showing, before the dialog
        // closes.
        if (TouchScreenKeyboard.visible) {
            this.Mfs.SearchBox.InputDeselected();
        }

        // The active panel decides which cancel event is logged.
        StatsManager.Instance.QuickEvent(this.Mfs.gameObject.activeSelf ? "sendGiftsDialogCancel" : "acceptGiftsDialogCancel");
        base.Close();
    }
}
