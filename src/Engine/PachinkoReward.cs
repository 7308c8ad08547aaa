namespace Engine
{
	/// <summary>
	/// A pachinko ball's landing: the pocket it fell in and what that pays.
	/// </summary>
	public class PachinkoReward
	{
		public int Pocket { get; set; }

		public Resource Reward { get; set; }
	}
}
