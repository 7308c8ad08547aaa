// Stand-in for Holoville.HOTween.SequenceParms (HOTween): the settings a Sequence is created with.
namespace Holoville.HOTween
{
	public class SequenceParms
	{
		internal int loops = 1;

		public SequenceParms Loops(int p_loops)
		{
			loops = p_loops;
			return this;
		}
	}
}
