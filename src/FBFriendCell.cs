/*
 * Shows one friend row for sending a gift or invite. Populate sets the labels and starts a profile
 * picture load on the shared UnityRunner, and the callback applies the texture to Image when it
 * arrives. All cells share a static pending set, so a new download waits while six or more are
 * pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FBFriendCell : MonoBehaviour {
    private const int MaxLoadRequests = 6;

    public tk2dSprite Image;
    public tk2dTextMesh Name;
    public tk2dTextMesh ButtonText;
    public tk2dUIToggleButton Checkbox;

    /// <summary>
    /// Static, so the pending count is shared by every cell; a URL stays in it from download start
    /// until its callback returns.
    /// </summary>
    private static HashSet<string> PendingProfilePictures = new HashSet<string>();

	//******************************
	//	Public Variables
	//******************************

    public Action SendGiftCallback {
        get;
        set;
    }

    public FBUser User {
        get;
        set;
    }

	//******************************
	//	Unity Overrides
	//******************************
	
	void Start () {
	}

    /// <summary>
    /// A cell without a checkbox counts as unchecked.
    /// </summary>
    public bool IsChecked() {
        if (this.Checkbox == null) {
            return false;
        }

        return this.Checkbox.IsOn;
    }

    public void Populate(FBUser user, Action sendGiftCallback, bool isInvite) {
        if (user == null || UnityRunner.Instance == null) {
            return;
        }
        this.ButtonText.text = isInvite ? "SEND INVITE" : "SEND GIFT";

        if (this.Name != null && !string.IsNullOrEmpty(user.Name)) {
            this.Name.text = user.Name;
        }


        // Runs on UnityRunner, not this component, so the cell may be gone or hidden when the
        // texture arrives; the callback checks Image and its active state before using it.
        UnityRunner.Instance.StartCoroutine(LoadProfilePic(user.ImageUrl, (t) => {
            if (t == null) {
                Debug.LogError("Bad texture from profile pic");
                return;
            }

            if (this.Image == null || this.Image.gameObject == null || !this.Image.gameObject.activeInHierarchy) {
                return;
            }

            Renderer renderer = this.Image.gameObject.GetComponent<Renderer>();
            if (renderer == null) {
                return;
            }

            renderer.material.mainTexture = t;

            MeshFilter filter = this.Image.gameObject.GetComponent<MeshFilter>();
            if (filter == null) {
                return;
            }


            // Resets the four quad corners to the full 0..1 range so the whole downloaded picture
            // fills the image rather than an atlas region.
            Vector2[] uv = filter.sharedMesh.uv;

            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(1, 0);
            uv[2] = new Vector2(0, 1);
            uv[3] = new Vector2(1, 1);

            filter.sharedMesh.uv = uv;
        }));

        this.User = user;
        this.SendGiftCallback = sendGiftCallback;
    }

    public void SendGift() {
        if (this.SendGiftCallback != null) {
            this.SendGiftCallback();
        }
    }

    private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback) {

        // Polls once per frame until fewer than six downloads are pending.
        while (PendingProfilePictures.Count >= MaxLoadRequests) {
            yield return null;
        }
        PendingProfilePictures.Add(url);

        using (WWW www = new WWW(url)) {
            yield return www;

            if (callback != null) {
                callback(www.texture);
            }
        }

        PendingProfilePictures.Remove(url);
    }
}
