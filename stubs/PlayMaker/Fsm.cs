// Stand-in for HutongGames.PlayMaker (PlayMaker visual scripting): the game only imports the namespace; this type gives it one.
namespace HutongGames.PlayMaker
{
	public class Fsm
	{
	}
}
