/// <summary>
/// Changes the hourly bonus: its waiting time and the credits it grants
/// </summary>
public class HourlyBonusModifier : Modifier
{
	public const string ConfigKey = "HourlyBonus";

	public HourlyBonusModifier(double cooldownMultiplier, double creditsMultiplier)
	{
		CooldownMultiplier = cooldownMultiplier;
		CreditsMultiplier = creditsMultiplier;
	}

	public double CooldownMultiplier { get; private set; }

	public double CreditsMultiplier { get; private set; }
}
