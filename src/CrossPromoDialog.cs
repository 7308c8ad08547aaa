/*
 * Dialog for one cross promotion. The static CrossPromo and CrossPromoImage must be set before
 * Init, which builds a sprite from the image, hides whatever is missing and logs a view; Play
 * closes the dialog and hands the promotion to the lobby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class CrossPromoDialog : DialogView
{
	public static CrossPromotion CrossPromo;
	public static Texture2D CrossPromoImage;

	public tk2dSprite CrossPromoSprite;
	public tk2dUIItem PlayButton;
	public tk2dUIItem CloseButton;

	private string Placement;

	private void Awake()
	{
		PlayButton.OnClick += PlayButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(string placement)
	{
		Placement = placement;

		if (CrossPromoImage != null)
		{
			// Wraps the texture in a one-sprite collection at runtime, with the anchor at the
			// image centre, so the tk2d sprite can show it.
			var sid = tk2dSpriteCollectionData.CreateFromTexture(CrossPromoImage, tk2dSpriteCollectionSize.Default(), new string[] { "Image" },
				new Rect[] { new Rect(0, 0, CrossPromoImage.width, CrossPromoImage.height) },
				new Vector2[] { new Vector2(CrossPromoImage.width / 2f, CrossPromoImage.height / 2f) });
			CrossPromoSprite.SetSprite(sid, "Image");
		}
		CrossPromoSprite.gameObject.SetActive(CrossPromoImage != null);
		PlayButton.gameObject.SetActive(CrossPromo != null);

		if (CrossPromo != null)
		{
			StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object> { { "promoID", CrossPromo.ID }, { "source", Placement }, { "version", "V_1.0" } }, false);
		}
	}

	private void PlayButton_OnClick()
	{
		Close();

		if (CrossPromo != null)
		{
			LobbyBaseBehaviour.TriggerCrossPromo(CrossPromo, Placement);
		}
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		// Detaches the button handlers set in Awake before the base class deactivates and destroys
		// the object.
		PlayButton.OnClick -= PlayButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
