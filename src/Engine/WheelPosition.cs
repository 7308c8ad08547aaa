namespace Engine
{
	/// <summary>
	/// One slice of a bonus wheel: what it shows and pays, in times the bet.
	/// </summary>
	public class WheelPosition
	{
		public WheelPosition()
		{
			Label = string.Empty;
		}

		public string Label { get; set; }

		public double Value { get; set; }

		public bool SpinAgain { get; set; }
	}
}
