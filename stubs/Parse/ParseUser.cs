// Stand-in for Parse.ParseUser (Parse SDK, the game's server): the signed-in user, an in-memory ParseObject.
namespace Parse
{
	public class ParseUser : ParseObject
	{
		internal ParseUser() : base("_User")
		{
		}

		/// <summary>Set by ParseFacebookUtils.LogInAsync; null until then.</summary>
		public static ParseUser CurrentUser { get; internal set; }
	}
}
