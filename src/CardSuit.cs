/// <summary>
/// The four playing-card suits: club, spade, heart and diamond.
/// </summary>
public enum CardSuit
{
    Club,
    Spade,
    Heart,
    Diamond
}
