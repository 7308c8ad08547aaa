// Stand-in for Parse.ParsePush (Parse SDK, push notifications): the received-push event; no push ever arrives here, so nothing raises it.
using System;

namespace Parse
{
	public static class ParsePush
	{
		public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;
	}
}
