// Stand-in for Facebook.Unity.IAppRequestResult (Facebook SDK): the answer to FB.AppRequest.
namespace Facebook.Unity
{
	public interface IAppRequestResult : IResult
	{
	}
}
