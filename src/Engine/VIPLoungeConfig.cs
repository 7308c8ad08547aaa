/*
 * Config record holding a machine name and an integer unlock tier, with no logic of its own.
 */
namespace Engine
{
	public class VIPLoungeConfig
	{
		public string MachineName { get; set; }
		public int UnlockTier { get; set; }
	}
}
