namespace Engine
{
	public class HighRollerConfig
	{
		/// <summary>Name of the high-roller machine.</summary>
		public string Id { get; set; }
	}
}
