// Stand-in for tk2dClippedSprite (2D Toolkit): a sprite drawn clipped; keeps its clip rectangle.
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
	[SerializeField] Rect _clipRect = new Rect(0f, 0f, 1f, 1f);

	public Rect ClipRect { get { return _clipRect; } set { _clipRect = value; } }
}
