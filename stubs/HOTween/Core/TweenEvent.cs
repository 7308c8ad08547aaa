// Stand-in for Holoville.HOTween.Core.TweenEvent (HOTween): what a callback with parameters receives.
namespace Holoville.HOTween.Core
{
	public class TweenEvent
	{
		internal readonly IHOTweenComponent tween;
		internal readonly object[] parms;

		internal TweenEvent(IHOTweenComponent p_tween, object[] p_parms)
		{
			tween = p_tween;
			parms = p_parms;
		}
	}
}
