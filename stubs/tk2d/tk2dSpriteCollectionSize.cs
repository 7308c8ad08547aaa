// Stand-in for tk2dSpriteCollectionSize (2D Toolkit): how many world units a texture pixel spans in a collection made at run time.
public class tk2dSpriteCollectionSize
{
	internal float unitsPerPixel = 0.01f;

	// 100 pixels per unit, as tk2d.
	public static tk2dSpriteCollectionSize Default()
	{
		return new tk2dSpriteCollectionSize();
	}

	// Pixel perfect for a camera of that orthographic size showing that resolution.
	public static tk2dSpriteCollectionSize ForResolution(float orthoSize, float width, float height)
	{
		return new tk2dSpriteCollectionSize { unitsPerPixel = orthoSize / (height * 0.5f) };
	}
}
