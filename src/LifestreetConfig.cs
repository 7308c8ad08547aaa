/// <summary>
/// Ad settings holding site, slot and ad key strings, all fixed at construction.
/// </summary>
public class LifestreetConfig : AdConfig
{
    public LifestreetConfig(string siteId, string slotId, string adKey)
    {
        SiteId = siteId;
        SlotId = slotId;
        AdKey = adKey;
    }

    public string SiteId { get; private set; }
    public string SlotId { get; private set; }
    public string AdKey { get; private set; }
}
