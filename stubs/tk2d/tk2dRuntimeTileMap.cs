// Stand-in for the tk2dRuntime.TileMap namespace (2D Toolkit): the game only imports it; this type makes it exist.
namespace tk2dRuntime.TileMap
{
	internal static class TileMapNamespace
	{
	}
}
