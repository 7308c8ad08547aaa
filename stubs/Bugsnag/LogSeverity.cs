// Stand-in for Bugsnag.LogSeverity (Bugsnag crash reporting): the level from which errors are reported.
namespace Bugsnag
{
	public enum LogSeverity
	{
		Error
	}
}
