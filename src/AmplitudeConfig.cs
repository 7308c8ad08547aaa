/// <summary>
/// Holds a regular key and a separate sandbox key, both read-only.
/// </summary>
public class AmplitudeConfig
{
	public AmplitudeConfig(string key, string sandboxKey)
	{
		Key = key;
		SandboxKey = sandboxKey;
	}

	public string Key { get; private set; }
    public string SandboxKey { get; private set; }
}
