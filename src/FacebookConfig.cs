/// <summary>
/// Holds one settable value: the credits granted on signup.
/// </summary>
public class FacebookConfig
{
	public double CreditGrantOnSignup { get; set; }
}
