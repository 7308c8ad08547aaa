// Stand-in for tk2dSpriteCollectionData (2D Toolkit): a sprite collection asset: the sprites it defines, by name. A blank one defines none.
using UnityEngine;

public class tk2dSpriteCollectionData : UnityEngine.Object
{
	public string spriteCollectionName;
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	// 0 for a name the collection doesn't define, as tk2d.
	public int GetSpriteIdByName(string name)
	{
		return GetSpriteIdByName(name, 0);
	}

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		for (int i = 0; spriteDefinitions != null && i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
			{
				return i;
			}
		}
		return defaultValue;
	}

	// A collection of the named regions of the texture; each anchor is in pixels from the region's top left.
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		tk2dSpriteCollectionData data = new tk2dSpriteCollectionData();
		data.name = "SpriteCollection";
		data.spriteCollectionName = "SpriteCollection";
		data.spriteDefinitions = new tk2dSpriteDefinition[names.Length];
		float unit = size.unitsPerPixel;
		for (int i = 0; i < names.Length; i++)
		{
			float w = regions[i].width, h = regions[i].height;
			Vector3 center = new Vector3((w * 0.5f - anchors[i].x) * unit, (anchors[i].y - h * 0.5f) * unit, 0f);
			data.spriteDefinitions[i] = new tk2dSpriteDefinition { name = names[i], untrimmedBounds = new Bounds(center, new Vector3(w * unit, h * unit, 0f)) };
		}
		return data;
	}
}
