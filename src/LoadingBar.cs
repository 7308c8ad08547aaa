/*
 * Sets a highlight sprite's width from a fill value clamped to 0..1, at 100 units for a full bar;
 * 0.42 becomes width 42, with the height kept.
 */
using UnityEngine;

public class LoadingBar : MonoBehaviour
{
	public tk2dSlicedSprite HighlightSprite;

	private float Percent { get; set; }

	private void Start()
	{
	}

	public float Value
	{
		get { return Percent; }
		set
		{
			if (value > 1f)
				value = 1f;
			else if (value < 0f)
				value = 0f;
			Percent = value;
			Vector2 dimensions = HighlightSprite.dimensions;
			HighlightSprite.dimensions = new Vector2(Percent * 100f, dimensions.y);
		}
	}
}
