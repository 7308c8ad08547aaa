/// <summary>
/// Empty base type shared by the ad network settings classes.
/// </summary>
public class AdConfig {}
