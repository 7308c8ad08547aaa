/*
 * A clickable tab that shows SelectedSprite or UnselectedSprite to match Selected and raises Click
 * with itself when its tk2dUIItem is pressed, adding that item if the object lacks one.
 */
using System;
using UnityEngine;

public class Tab : MonoBehaviour
{
	public tk2dBaseSprite Sprite;
	public string SelectedSprite = "ui_radio_on";
	public string UnselectedSprite = "ui_radio_off";

	public event Action<Tab> Click;

	public bool Selected { get; private set; }

	private tk2dUIItem Button;

	private void Awake()
	{
		Button = GetComponent<tk2dUIItem>();
		if (Button == null)
		{
			Button = gameObject.AddComponent<tk2dUIItem>();
		}
		Button.OnClick += Button_OnClick;

		// Applies the current state at once so the sprite matches Selected before any click.
		SetSelected(Selected);
	}

	public void SetSelected(bool selected)
	{
		Selected = selected;
		if (Sprite != null)
		{
			Sprite.SetSprite(selected ? SelectedSprite : UnselectedSprite);
		}
	}

	private void Button_OnClick()
	{
		if (Click != null)
		{
			Click(this);
		}
	}

	private void OnDestroy()
	{
		if (Button != null)
		{
			Button.OnClick -= Button_OnClick;
		}
	}
}
