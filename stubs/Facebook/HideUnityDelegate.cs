// Stand-in for Facebook.Unity.HideUnityDelegate (Facebook SDK): called when a Facebook dialog hides or shows the game (never, here).
namespace Facebook.Unity
{
	public delegate void HideUnityDelegate(bool isUnityShown);
}
