// Stand-in for Facebook.Unity.IResult (Facebook SDK): what every call answers.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		/// <summary>The error text, or null on success.</summary>
		string Error { get; }

		/// <summary>RawResult read as plain Dictionary/List/long/double/bool/string values.</summary>
		IDictionary<string, object> ResultDictionary { get; }

		/// <summary>The answer as JSON text.</summary>
		string RawResult { get; }
	}
}
