// Stand-in for Parse.ParseException (Parse SDK): the error a failed server call's Task holds.
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		internal ParseException(string message) : base(message)
		{
		}
	}
}
