/*
 * A buff tied to one machine; an empty bet resource matches every bet.
 */
namespace Engine
{
	public class Buff
	{
		public string MachineName { get; set; }
		public string BetResource { get; set; }

		public bool IsValidFor(string machineName, string betResource)
		{
			return MachineName == machineName
				&& (string.IsNullOrEmpty(BetResource) || BetResource == betResource);
		}
	}
}
