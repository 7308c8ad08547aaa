// Stand-in for Facebook.Unity.AccessToken (Facebook SDK): the signed-in player's token, set by a login.
using System;

namespace Facebook.Unity
{
	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId, DateTime expirationTime)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
		}

		/// <summary>Null until a login.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public DateTime ExpirationTime { get; private set; }
	}
}
