// Stand-in for Facebook.Unity.FB (Facebook SDK, sign-in): one local player, no friends; Graph calls and app requests answer from what this stand-in holds; the link the game was opened through is the setting MULTISPIN_APP_LINK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		private const string LocalUserId = "local-player";
		private const string LocalFirstName = "Local";
		private const string LocalLastName = "Player";
		private const string LocalName = LocalFirstName + " " + LocalLastName;

		private static readonly List<string> grantedPermissions = new List<string>();
		private static readonly List<Dictionary<string, object>> requests = new List<Dictionary<string, object>>();
		private static int lastRequestId;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>Completes at once: calls onInitComplete. Nobody is logged in yet.</summary>
		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
		{
			Debug.Log("Facebook: initialized for app " + appId);
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			Debug.Log("Facebook: app activated");
		}

		public static void LogPurchase(float logPurchase)
		{
			Debug.Log("Facebook: purchase logged, " + logPurchase.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Logs in the local player with these permissions (plus public_profile).</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			FacebookResult result;
			if (!IsInitialized)
			{
				result = FacebookResult.Failure("FB.Init has not been called", 1);
			}
			else
			{
				foreach (string permission in new[] { "public_profile" }.Concat(permissions ?? Enumerable.Empty<string>()))
				{
					if (!grantedPermissions.Contains(permission))
					{
						grantedPermissions.Add(permission);
					}
				}
				if (AccessToken.CurrentAccessToken == null)
				{
					// Unlike the SDK, no login dialog is shown and the player cannot decline. A
					// token valid for 60 days is made once and then kept, and each later call only
					// adds permissions.
					AccessToken.CurrentAccessToken = new AccessToken("local-access-token", LocalUserId, DateTime.UtcNow.AddDays(60));
				}
				Debug.Log("Facebook: logged in as " + LocalName + " (" + LocalUserId + ")");
				result = FacebookResult.Success(new Dictionary<string, object>
				{
					{ "user_id", LocalUserId },
					{ "access_token", AccessToken.CurrentAccessToken.TokenString },
					{ "granted_permissions", grantedPermissions.ToList() }
				});
			}
			if (callback != null)
			{
				// The callback runs before this method returns, whereas the SDK answers later,
				// once its login dialog closes.
				callback(result);
			}
		}

		/// <summary>Answers me?fields=..., me/apprequests, me/friends, me/permissions, me/likes/ID and DELETE of a request id; anything else is an error.</summary>
		public static void API(string url, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Debug.Log("Facebook: Graph " + method + " " + url);
			FacebookResult result = Graph(url ?? string.Empty, method);
			if (result.Error != null)
			{
				Debug.Log("Facebook: Graph error: " + result.Error);
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		/// <summary>Keeps the request (from the local player) and answers {"request": id, "to": [...]}; with no recipients, {"cancelled": true}.</summary>
		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			FacebookResult result;
			List<object> recipients = to == null ? new List<object>() : to.Where(id => !string.IsNullOrEmpty(id)).Cast<object>().ToList();
			if (!IsLoggedIn)
			{
				result = FacebookResult.Failure("(#2500) An active access token must be used", 2500);
			}
			else if (recipients.Count == 0)
			{
				result = FacebookResult.Success(new Dictionary<string, object> { { "cancelled", true } });
			}
			else
			{
				// Requests live only in this static list for the session, with ids counted up from
				// 1; the SDK sends them to Facebook instead.
				string id = (++lastRequestId).ToString(CultureInfo.InvariantCulture);
				requests.Add(new Dictionary<string, object>
				{
					{ "id", id },
					{ "from", new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalName } } },
					{ "to", recipients },
					{ "message", message },
					{ "data", data }
				});
				Debug.Log("Facebook: app request " + id + " sent to " + string.Join(", ", recipients.Select(r => (string)r).ToArray()) + ": " + message);
				result = FacebookResult.Success(new Dictionary<string, object> { { "request", id }, { "to", recipients } });
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		/// <summary>The link the game was opened through: the setting MULTISPIN_APP_LINK; without it, an empty answer.</summary>
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			string url = Environment.GetEnvironmentVariable("MULTISPIN_APP_LINK");
			if (callback != null)
			{
				callback(string.IsNullOrEmpty(url) ? FacebookResult.Success(new Dictionary<string, object>()) : FacebookResult.AppLink(url));
			}
		}

		private static FacebookResult Graph(string url, HttpMethod method)
		{
			if (!IsLoggedIn)
			{
				return FacebookResult.Failure("(#2500) An active access token must be used to query information about the current user.", 2500);
			}
			int queryStart = url.IndexOf('?');
			string path = (queryStart < 0 ? url : url.Substring(0, queryStart)).Trim('/');
			string query = queryStart < 0 ? string.Empty : url.Substring(queryStart + 1);

			if (method == HttpMethod.DELETE)
			{
				// The path, with its slashes trimmed, must equal a stored id: deleting "/3"
				// removes request 3.
				int index = requests.FindIndex(r => (string)r["id"] == path);
				if (index < 0)
				{
					return FacebookResult.Failure("(#803) Some of the aliases you requested do not exist: " + path, 803);
				}
				requests.RemoveAt(index);
				Debug.Log("Facebook: app request " + path + " deleted");
				return FacebookResult.Success(new Dictionary<string, object> { { "success", true } });
			}
			if (method == HttpMethod.GET)
			{
				if (path == "me")
				{
					return FacebookResult.Success(Me(QueryValue(query, "fields")));
				}
				if (path == "me/apprequests")
				{
					var received = requests
						.Where(r => ((List<object>)r["to"]).Contains(LocalUserId))
						.Select(r => (object)new Dictionary<string, object>
						{
							{ "id", r["id"] },
							{ "from", r["from"] },
							{ "to", new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalName } } },
							{ "message", r["message"] },
							{ "data", r["data"] }
						});
					return Data(received);
				}
				if (path == "me/friends")
				{
					return Data(Enumerable.Empty<object>());
				}
				if (path == "me/permissions")
				{
					return Data(grantedPermissions.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }));
				}
				if (path.StartsWith("me/likes/", StringComparison.Ordinal))
				{
					return Data(Enumerable.Empty<object>());
				}
			}
			return FacebookResult.Failure("(#100) Unsupported " + method + " request: " + path + " (the Facebook stand-in holds no such object)", 100);
		}

		private static FacebookResult Data(IEnumerable<object> items)
		{
			return FacebookResult.Success(new Dictionary<string, object> { { "data", items.ToList() } });
		}

		/// <summary>The local player's fields that were asked for (id, name by default); friend lists are empty.</summary>
		private static Dictionary<string, object> Me(string fields)
		{
			var known = new Dictionary<string, object>
			{
				{ "id", LocalUserId },
				{ "first_name", LocalFirstName },
				{ "last_name", LocalLastName },
				{ "name", LocalName },
				{ "friends", new Dictionary<string, object> { { "data", new List<object>() } } },
				{ "invitable_friends", new Dictionary<string, object> { { "data", new List<object>() } } }
			};
			var answer = new Dictionary<string, object> { { "id", LocalUserId } };
			foreach (string field in fields == null ? new List<string> { "name" } : TopLevelFields(fields))
			{
				if (known.ContainsKey(field))
				{
					answer[field] = known[field];
				}
			}
			return answer;
		}

		/// <summary>"id,friends.limit(5).fields(a,b),name" gives id, friends, name.</summary>
		private static List<string> TopLevelFields(string fields)
		{
			var names = new List<string>();
			int depth = 0;
			int start = 0;
			for (int i = 0; i <= fields.Length; i++)
			{
				char c = i < fields.Length ? fields[i] : ',';
				if (c == '(' || c == '{')
				{
					depth++;
				}
				else if (c == ')' || c == '}')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					string part = fields.Substring(start, i - start).Trim();
					int end = part.IndexOfAny(new[] { '.', '(', '{' });
					names.Add(end < 0 ? part : part.Substring(0, end));
					start = i + 1;
				}
			}
			return names;
		}

		private static string QueryValue(string query, string name)
		{
			foreach (string pair in query.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq) == name)
				{
					return Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			}
			return null;
		}

		public static class Mobile
		{
			/// <summary>No deferred link: an empty answer.</summary>
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
			{
				if (callback != null)
				{
					callback(FacebookResult.Success(new Dictionary<string, object>()));
				}
			}
		}

		public static class Canvas
		{
			/// <summary>The store answers every purchase as not paid.</summary>
			public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate<IPayResult> callback)
			{
				Debug.Log("Facebook: pay " + action + " " + product + ": not paid");
				if (callback != null)
				{
					callback(FacebookResult.Failure("not paid", 1));
				}
			}
		}
	}
}
