// Stand-in for Facebook.Unity.IPayResult (Facebook SDK): the answer to FB.Canvas.Pay.
namespace Facebook.Unity
{
	public interface IPayResult : IResult
	{
	}
}
