// Stand-in for tk2dSlicedSprite (2D Toolkit): a nine-sliced sprite; keeps its dimensions.
using UnityEngine;

public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 _dimensions = new Vector2(50f, 50f);

	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
}
