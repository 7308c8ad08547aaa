/*
 * A named amount; ToString prints it as Name:Count, for example Credits:50.
 */
namespace Engine
{
	public class Resource
	{
		public const string CreditsType = "Credits";

		public string Name { get; set; }
		public double Count { get; set; }

		public override string ToString()
		{
			return Name + ":" + Count;
		}
	}
}
