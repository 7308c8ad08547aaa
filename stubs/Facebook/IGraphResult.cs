// Stand-in for Facebook.Unity.IGraphResult (Facebook SDK): the answer to FB.API.
namespace Facebook.Unity
{
	public interface IGraphResult : IResult
	{
	}
}
