// Stand-in for com.adjust.sdk.AdjustEvent (Adjust attribution SDK): an event token with optional revenue.
using System.Globalization;

namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		private readonly string eventToken;
		private double? revenue;
		private string currency;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}

		internal string Describe()
		{
			return eventToken + (revenue.HasValue ? " (revenue " + revenue.Value.ToString(CultureInfo.InvariantCulture) + " " + currency + ")" : "");
		}
	}
}
