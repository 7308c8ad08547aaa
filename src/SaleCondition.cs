public class SaleCondition : Condition
{
    public const string ConfigKey = "Sale";

    public SaleCondition(string saleName)
    {
        SaleName = saleName;
    }

    public string SaleName { get; private set; }

    /// <summary>
    /// "None" and "Any" are reserved, so a sale keyed with either word cannot be targeted by name.
    /// Matching is case-sensitive.
    /// </summary>
    public override bool IsValid()
    {
        switch (SaleName)
        {
            case "None": //if the deal specifies None then only show when there is not sale
                return SaleManager.Instance.ActiveSale == null;
            case "Any": //if the deal specifies Any then only show when there is a sale
                return SaleManager.Instance.ActiveSale != null;
            default: // if the deal requires a specific sale only show if that sale is active
                return SaleManager.Instance.ActiveSale != null && SaleManager.Instance.ActiveSale.Key == SaleName;
        }
    }
}
