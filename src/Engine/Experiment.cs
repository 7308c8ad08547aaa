namespace Engine
{
	public class Experiment
	{
		public string Name { get; set; }
		public string Salt { get; set; }

		/// <summary>"Split": Value is the number of variants the player is hashed into; otherwise Value is the variant.</summary>
		public string Type { get; set; }

		public int Value { get; set; }
	}
}
