// Stand-in for Facebook.Unity.IAppLinkResult (Facebook SDK): the link the game was opened with (none, here).
namespace Facebook.Unity
{
	public interface IAppLinkResult : IResult
	{
		string Url { get; }

		string TargetUrl { get; }
	}
}
