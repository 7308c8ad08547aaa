// Stand-in for Parse.ParseInstallation (Parse SDK, push registration): this device's installation, kept in memory.
namespace Parse
{
	public class ParseInstallation : ParseObject
	{
		private static readonly ParseInstallation current = new ParseInstallation();

		private ParseInstallation() : base("_Installation")
		{
			DeviceToken = "local-device-token";
		}

		public static ParseInstallation CurrentInstallation
		{
			get { return current; }
		}

		/// <summary>A fixed local token: the device counts as registered for push, though no push ever arrives.</summary>
		public string DeviceToken { get; private set; }

		public int Badge { get; set; }
	}
}
