/// <summary>
/// Passes when the user's credit balance lies in MinCredits to MaxCredits inclusive. Only a
/// negative max is replaced by int.MaxValue, so a max of 0 allows only balances of 0 or less.
/// </summary>
public class PlayerCreditsCondition : Condition
{
    public PlayerCreditsCondition(int minLevel, int maxLevel)
    {
        MinCredits = minLevel;
        MaxCredits = maxLevel;

        if (MaxCredits < 0)
            MaxCredits = int.MaxValue;
    }

    public int MinCredits { get; private set; }

    public int MaxCredits { get; private set; }

    public override bool IsValid()
    {
        double credits = UserManager.Instance.User.Credits;

        return MinCredits <= credits && credits <= MaxCredits;
    }

    public const string ConfigKey = "PlayerCredits";
}
