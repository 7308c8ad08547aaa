// Stand-in for Parse.ParseFacebookUtils (Parse SDK): logs in with a Facebook id, one in-memory ParseUser per id.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public static class ParseFacebookUtils
	{
		private static readonly Dictionary<string, ParseUser> usersByFacebookId = new Dictionary<string, ParseUser>();

		/// <summary>Completes on a worker thread with the user for that Facebook id (created at the first login) and makes it CurrentUser.</summary>
		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
		{
			Debug.Log("Parse: logging in Facebook user " + userId);
			return Task.Run(() =>
			{
				if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(accessToken))
				{
					throw new ParseException("Facebook login needs a user id and an access token");
				}
				if (expiration < DateTime.UtcNow)
				{
					throw new ParseException("Facebook access token expired");
				}
				ParseUser user;
				lock (usersByFacebookId)
				{
					if (!usersByFacebookId.TryGetValue(userId, out user))
					{
						user = new ParseUser();
						user.AssignObjectId();
						usersByFacebookId[userId] = user;
					}
				}
				ParseUser.CurrentUser = user;
				return user;
			});
		}
	}
}
