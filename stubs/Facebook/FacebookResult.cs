// Stand-in for the Facebook SDK's result classes (Facebook.Unity): one answer, held as JSON text and as a plain dictionary.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Unity
{
	internal sealed class FacebookResult : IGraphResult, IAppRequestResult, IAppLinkResult, IPayResult, ILoginResult
	{
		private FacebookResult(object answer, string error)
		{
			Error = error;
			RawResult = JsonConvert.SerializeObject(answer);
			ResultDictionary = global::MiniJSON.Json.Deserialize(RawResult) as Dictionary<string, object>;
		}

		public string Error { get; private set; }

		public IDictionary<string, object> ResultDictionary { get; private set; }

		public string RawResult { get; private set; }

		public string Url { get; private set; }

		public string TargetUrl { get { return null; } }

		internal static FacebookResult Success(object answer)
		{
			return new FacebookResult(answer, null);
		}

		/// <summary>The answer of an app link query for a game opened through this link.</summary>
		internal static FacebookResult AppLink(string url)
		{
			return new FacebookResult(new Dictionary<string, object> { { "url", url } }, null) { Url = url };
		}

		/// <summary>An error answer: RawResult is {"error": {"message", "code"}}, Error the message.</summary>
		internal static FacebookResult Failure(string message, int code)
		{
			var error = new Dictionary<string, object> { { "message", message }, { "code", code } };
			return new FacebookResult(new Dictionary<string, object> { { "error", error } }, message);
		}
	}
}
