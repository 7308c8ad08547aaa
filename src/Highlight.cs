using Holoville.HOTween;
using UnityEngine;

public class Highlight : MonoBehaviour
{
	public tk2dSlicedSprite Sprite;
	public float PulseTime = 0.4f;

	/// <summary>Top-left corner of the highlighted area, local to the reels</summary>
	public Vector3 Origin;

	/// <summary>Width and height of the highlighted area (height runs down, so it is negative)</summary>
	public Vector2 Box;

	private Tweener pulse;

	public void Play()
	{
		Stop();

		transform.localPosition = Origin + new Vector3(Box.x / 2f, Box.y / 2f, 0);

		if (Sprite != null)
		{
			Sprite.dimensions = new Vector2(Mathf.Abs(Box.x), Mathf.Abs(Box.y));
			Sprite.color = Color.white;
			pulse = HOTween.To(Sprite, PulseTime, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).Loops(-1, LoopType.Yoyo));
		}
	}

	public void Stop()
	{
		if (pulse != null)
		{
			HOTween.Kill(pulse);
			pulse = null;
		}
	}

	private void OnDestroy()
	{
		Stop();
	}
}
