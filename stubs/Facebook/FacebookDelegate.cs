// Stand-in for Facebook.Unity.FacebookDelegate (Facebook SDK): the callback every call answers through.
namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
