namespace Engine
{
	/// <summary>
	/// One spin of a bonus wheel: the slice it stops at and what it pays, in times the bet.
	/// </summary>
	public class WheelResult
	{
		public int Index { get; set; }

		public double Winning { get; set; }

		public bool SpinAgain { get; set; }
	}
}
