namespace Engine
{
	/// <summary>
	/// The reel that kept a spin from triggering a feature.
	/// </summary>
	public class NearHit
	{
		public int ReelIndex { get; set; }
	}
}
