// Stand-in for Holoville.HOTween.IHOTweenComponent (HOTween): what Tweener and Sequence share.
namespace Holoville.HOTween
{
	public interface IHOTweenComponent
	{
		bool isComplete { get; }
		void Play();
		void Pause();
		void Kill();
	}
}
