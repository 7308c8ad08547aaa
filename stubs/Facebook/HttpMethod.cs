// Stand-in for Facebook.Unity.HttpMethod (Facebook SDK): the Graph request verbs.
namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}
