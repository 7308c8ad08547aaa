/*
 * Swaps a sprite between a pressed image and a default image as the tk2d UI item is pressed and
 * released, starting from the default.
 */
using UnityEngine;

public class ImageButton : MonoBehaviour
{
	public tk2dUIItem ButtonObject;
	public tk2dSprite ImageSprite;
	public string DefaultImage;
	public string OnDownImage;

	private void Start()
	{
		ButtonObject.OnRelease += OnRelease;
		ButtonObject.OnDown += OnDown;
		ImageSprite.SetSprite(DefaultImage);
	}

	private void OnRelease()
	{
		ImageSprite.SetSprite(DefaultImage);
	}

	private void OnDown()
	{
		ImageSprite.SetSprite(OnDownImage);
	}
}
