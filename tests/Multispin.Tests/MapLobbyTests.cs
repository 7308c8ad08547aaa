/*
 * Plays a scripted run of clicks, waits and screen dumps, then splits the output into one text per
 * scene. It checks that the map opened from a machine's menu shows machine cards and one pin dot,
 * that a pin narrows the map to its locked card, and that a card opens its machine.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Multispin.Tests
{
	public class MapLobbyTests
	{
		[Fact]
		public void MapButtonOfAMachineMenuOpensTheMapWhosePinsShowCardsThatOpenTheirMachines()
		{
			string[] shots = Shots(new Game().Play("wait 3\nclick ClassicSevens\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n"
				+ "click MenuButton\nwait 1\nclick MapButton\nwait 2\nscreen\nclick LuckyCherriesPin\nwait 1\nscreen\n"
				+ "click SimpleSevensPin\nwait 1\nclick SimpleSevens\nwait 2\nscreen\n"));
			Assert.StartsWith("scene LobbyLoader", shots[0]);
			Assert.DoesNotContain("\n  Lobby\n", shots[0]);
			Assert.Matches("\n  Map\n    ClassicSevens \\[button\\]\n      PlayButtonSprite <ui_button_chrome_blue>\n", shots[0]);
			Assert.Contains("Dot1 <lobby_pin_light>", shots[0]);
			Assert.DoesNotContain("Dot2", shots[0]);
			// a pin shows its machine's card alone, locked below the machine's level
			Assert.DoesNotContain("ClassicSevens [button]", shots[1]);
			Assert.Matches("LuckyCherries \\[button\\]\n +PlayButtonSprite <ui_button_chrome_gray>\n +LockedLevel \"2\"", shots[1]);
			Assert.StartsWith("scene SimpleSlot", shots[2]);
		}

		static string[] Shots(string output)
		{
			// The zero-width lookahead keeps each "scene " header at the start of its piece, and
			// the Where drops any text before the first header, so shots[0] is the first dump.
			return Regex.Split(output, "^(?=scene )", RegexOptions.Multiline).Where(s => s.StartsWith("scene ")).ToArray();
		}
	}
}
