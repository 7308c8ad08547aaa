// Stand-in for Facebook.Unity.OGActionType (Facebook SDK): what an app request does with its object.
namespace Facebook.Unity
{
	public enum OGActionType
	{
		SEND,
		ASKFOR,
		TURN
	}
}
