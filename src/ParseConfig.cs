/// <summary>
/// Holds three backend keys (application, .NET and REST). Unlike the ad settings, these have public
/// setters.
/// </summary>
public class ParseConfig
{
    public ParseConfig(string applicationKey, string dotNetKey, string restKey)
    {
        ApplicationKey = applicationKey;
        DotNetKey = dotNetKey;
        RestKey = restKey;
    }

    public string ApplicationKey { get; set; }
    public string DotNetKey { get; set; }
    public string RestKey { get; set; }
}
