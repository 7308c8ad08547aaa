/*
 * Awake makes sure the banner has a tk2dUIItem and routes its taps through Button_OnClick, and
 * SetTexture turns a loaded texture into the sprite the banner shows.
 */
using System;
using Engine;
using UnityEngine;

/// <summary>
/// The lobby carousel's banner for another game: shows the promotion's image and raises OnClick with the
/// promotion when tapped.
/// </summary>
public class CarouselCrossPromoLogic : MonoBehaviour
{
	public tk2dSprite Image;

	public CrossPromotion Config { get; set; }
	public Action<CrossPromotion> OnClick { get; set; }

	void Awake()
	{
		tk2dUIItem button = GetComponent<tk2dUIItem>();
		if (button == null)
		{
			button = gameObject.AddComponent<tk2dUIItem>();
		}
		button.OnClick += Button_OnClick;
	}

	public void SetTexture(Texture2D texture)
	{
		// Falls back to a sprite on the same object; with no sprite or no texture the image stays
		// as it is.
		tk2dSprite sprite = Image != null ? Image : GetComponent<tk2dSprite>();
		if (sprite == null || texture == null)
		{
			return;
		}

		// A one-sprite collection named "Image" covers the whole texture, anchored at its centre
		// (a 512×256 texture gets anchor 256,128).
		tk2dSpriteCollectionData collection = tk2dSpriteCollectionData.CreateFromTexture(texture,
			tk2dSpriteCollectionSize.Default(),
			new string[] { "Image" },
			new Rect[] { new Rect(0, 0, texture.width, texture.height) },
			new Vector2[] { new Vector2(texture.width / 2f, texture.height / 2f) });
		sprite.SetSprite(collection, "Image");
	}

	void Button_OnClick()
	{
		// Taps before Config and OnClick are both set are ignored.
		if (Config != null && OnClick != null)
		{
			OnClick(Config);
		}
	}
}
