/// <summary>
/// Ad settings holding one key, fixed at construction.
/// </summary>
public class AmazonAdsConfig : AdConfig
{
    public AmazonAdsConfig(string key)
    {
        Key = key;
    }

    public string Key { get; private set; }
}
