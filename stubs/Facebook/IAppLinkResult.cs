// Stand-in for Facebook.Unity.IAppLinkResult (Facebook SDK): the link the game was opened with (FB.GetAppLink: the setting MULTISPIN_APP_LINK).
namespace Facebook.Unity
{
	public interface IAppLinkResult : IResult
	{
		string Url { get; }

		string TargetUrl { get; }
	}
}
