// Stand-in for Holoville.HOTween.Core.TweenDelegate (HOTween): the callback and ease function types.
namespace Holoville.HOTween.Core
{
	public static class TweenDelegate
	{
		public delegate void TweenCallback();

		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);

		public delegate float EaseFunc(float elapsed, float startValue, float changeValue, float duration, float overshootOrAmplitude, float period);
	}
}
