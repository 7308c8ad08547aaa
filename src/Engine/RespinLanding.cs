namespace Engine
{
	/// <summary>
	/// A reel that lands with the respin effect, and which of the view's stop curves it uses.
	/// </summary>
	public class RespinLanding
	{
		public int reel;
		public int curve;
	}
}
