/*
 * Shows one received gift request. Populate keeps the request, names the sender or falls back to A
 * friend, and shows the gift amount. It then loads the sender's profile picture onto Image.
 * Request stays available until Dispose or destruction clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Engine;

using UnityEngine;

using Engine.Prediction;
using Engine.Game;


public class FBGiftCell : MonoBehaviour {
    public tk2dSprite Image;
    public tk2dTextMesh Name;
    public tk2dTextMesh Reward;

    public FBRequest Request {
        get;
        private set;
    }

    public virtual void Populate(FBRequest request, FBUser friend) {
        this.Request = request;
        string gifterName = friend != null ? friend.Name : "A friend";

        if (this.Name != null) {
            this.Name.text = gifterName; 
        }

        if (this.Reward != null) {
            // The amount is the count of the gift named BasicGift in the user's last bundle
            // config, prefixed with a plus sign.
            this.Reward.text = "+"+Util.CreditFormat(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count);
        }

        if (friend != null) {
            string profileImageUrl = friend.ImageUrl;
            // Loaded only for a known friend. Unlike FBFriendCell's loader, this one starts the
            // download at once with no shared pending limit. The UV reset makes the whole texture
            // fill the quad.
            UnityRunner.Instance.StartCoroutine(LoadProfilePic(profileImageUrl, (t) => {
                if (t == null) {
                    Debug.LogError("Bad texture from profile pic");
                    return;
                }

                Renderer renderer = this.Image.gameObject.GetComponent<Renderer>();

                renderer.material.mainTexture = t;

                MeshFilter filter = this.Image.gameObject.GetComponent<MeshFilter>();
                Vector2[] uv = filter.sharedMesh.uv;

                uv[0] = new Vector2(0, 0);
                uv[1] = new Vector2(1, 0);
                uv[2] = new Vector2(0, 1);
                uv[3] = new Vector2(1, 1);

                filter.sharedMesh.uv = uv;
            }));
        }
    }

    public void Dispose() {
        this.Request = null;
    }

    void OnDestroy() {
        Dispose();
    }

    private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback) {
        using (WWW www = new WWW(url)) {
            yield return www;

            if (callback != null) {
                callback(www.texture);
            }
        }
    }
}
