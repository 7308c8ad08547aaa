/*
 * Extends the out-of-credits dialog with a cross-promotion banner. After the base Init fills the
 * packages, it logs a view and builds a sprite from the static CrossPromoImage, so both statics
 * must be set before Init. CrossPromoClick triggers the promotion and closes through CloseDialog,
 * so OnClose still fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using TranslationTools;

public class OutOfCreditsDialogXPromo : OutOfCreditsDialogV2 {
    
    public static Engine.CrossPromotion CrossPromo;
    public static Texture2D CrossPromoImage;
    public tk2dSprite CrossPromoSprite;

    public override void Init(EventHandler onPurchaseComplete) 
    {
        base.Init(onPurchaseComplete);

        StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object> { { "promoID", CrossPromo.ID }, { "source", "XPromoOOC" }, { "version", "V_1.0" } }, false);

        // replace sprite with loaded one
        var sid = tk2dSpriteCollectionData.CreateFromTexture(CrossPromoImage, tk2dSpriteCollectionSize.Default(), new string[] { "Image" },
            new Rect[] {new Rect(0, 0, CrossPromoImage.width, CrossPromoImage.height)},
            new Vector2[] { new Vector2(CrossPromoImage.width / 2f, CrossPromoImage.height / 2f) });
        // The new collection holds one sprite named "Image" that covers the whole texture and
        // pivots at its center, so that name selects it.
        CrossPromoSprite.GetComponent<tk2dSprite>().SetSprite(sid, "Image");
        CrossPromoSprite.gameObject.SetActive(true);
    }

    public void CrossPromoClick()
    {
        LobbyBaseBehaviour.TriggerCrossPromo(CrossPromo, "XPromoOOC");
        CloseDialog();
    }
}
