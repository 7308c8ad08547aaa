// Stand-in for Parse.ParsePushNotificationEventArgs (Parse SDK): a received push's payload.
using System;

namespace Parse
{
	public class ParsePushNotificationEventArgs : EventArgs
	{
		internal ParsePushNotificationEventArgs(string stringPayload)
		{
			StringPayload = stringPayload;
		}

		public string StringPayload { get; private set; }
	}
}
