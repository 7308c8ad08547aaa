/// <summary>
/// Error-reporting settings. The caller supplies the key and optionally the minimum notify
/// severity, which defaults to Error. The constructor fixes SSL and auto-notify to true, the
/// environment to production and the platform to android.
/// </summary>
public class BugsnagConfig : MetricConfig
{
    public BugsnagConfig(string key, Bugsnag.LogSeverity notifyLevel = Bugsnag.LogSeverity.Error)
    {
        Key = key;
        UseSSL = true;
        AutoNotify = true;
        NotifyLevel = notifyLevel;
        Environment = "production";
        Platform = "android";
    }

    public string Key { get; private set; }
    public string Environment { get; private set; }
    public string Platform { get; private set; }
    public bool UseSSL { get; private set; }
    public bool AutoNotify { get; private set; }
    public Bugsnag.LogSeverity NotifyLevel { get; private set; }
}
