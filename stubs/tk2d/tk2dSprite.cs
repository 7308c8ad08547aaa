// Stand-in for tk2dSprite (2D Toolkit): a plain sprite; see tk2dBaseSprite.
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
	// As tk2d: a new object holding a sprite of a one-sprite collection made from the texture region.
	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		tk2dSpriteCollectionData data = tk2dSpriteCollectionData.CreateFromTexture(texture, size, new string[] { "Unnamed" }, new Rect[] { region }, new Vector2[] { anchor });
		GameObject go = new GameObject("New Game Object");
		go.AddComponent<tk2dSprite>().SetSprite(data, "Unnamed");
		return go;
	}
}
