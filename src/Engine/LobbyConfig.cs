namespace Engine
{
	public class LobbyConfig
	{
		public int Version { get; set; }

		/// <summary>Asset bundle file name, with its extension.</summary>
		public string Filename { get; set; }
	}
}
