// Stand-in for Facebook.Unity.InitDelegate (Facebook SDK): called when FB.Init completes.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
