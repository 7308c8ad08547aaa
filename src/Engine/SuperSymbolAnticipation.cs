namespace Engine
{
	/// <summary>
	/// A super symbol being anticipated: it covers Size reels from ReelIndex.
	/// </summary>
	public class SuperSymbolAnticipation
	{
		public int ReelIndex { get; set; }
		public int Size { get; set; }
	}
}
