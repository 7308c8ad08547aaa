/*
 * Per-machine lobby card tint, held as red, green, blue and alpha percent values.
 */
namespace Engine
{
	public class LobbyCardColor
	{
		public string MachineName { get; set; }
		public float RedPercent { get; set; }
		public float GreenPercent { get; set; }
		public float BluePercent { get; set; }
		public float AlphaPercent { get; set; }
	}
}
