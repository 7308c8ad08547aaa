/// <summary>
/// Ad settings type that adds no members to its empty base.
/// </summary>
public class ApplovinConfig : AdConfig
{
}
