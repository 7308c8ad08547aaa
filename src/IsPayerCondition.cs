/// <summary>
/// Passes when the user's payer status equals Value, so false targets non-payers.
/// </summary>
public class IsPayerCondition : Condition
{
    public IsPayerCondition(bool val)
    {
        Value = val;
    }

    public bool Value { get; private set; }

    public override bool IsValid()
    {
        return Value == UserManager.Instance.User.Stats.PayerStatus;
    }

    public const string ConfigKey = "IsPayer";
}
