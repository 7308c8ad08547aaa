/// <summary>
/// Two placement choices, Ooc and Dialog, with no behaviour attached.
/// </summary>
public enum AdditionalPlacement
{
    Ooc,
    Dialog
}
