namespace Engine
{
	/// <summary>
	/// A view that draws one symbol of a reel.
	/// </summary>
	public interface ISymbolView
	{
	}
}
