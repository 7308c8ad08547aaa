/// <summary>
/// Passes when the user's level number lies in MinLevel to MaxLevel inclusive; a max below 1, as
/// given when the config omits it, is replaced with 9999999.
/// </summary>
public class PlayerLevelCondition : Condition
{
    public PlayerLevelCondition(int minLevel, int maxLevel)
    {
        MinLevel = minLevel;
        MaxLevel = maxLevel;

        if (MaxLevel < 1)
            MaxLevel = 9999999;
    }

    public int MinLevel { get; private set; }

    public int MaxLevel { get; private set; }

    public override bool IsValid()
    {
        int level = UserManager.Instance.User.Level.LevelNum;

        return MinLevel <= level && level <= MaxLevel;
    }

    public const string ConfigKey = "PlayerLevel";
}
