/// <summary>
/// Actions a click can request, from closing a view to a quick autospin.
/// </summary>
public enum ClickAction
{
    Close,
    Purchase,
    Help,
    Map,
    Support,
    QuickAutospin
}
