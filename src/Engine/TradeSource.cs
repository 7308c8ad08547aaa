namespace Engine
{
	/// <summary>
	/// What a spin handed in for a feature (bonus fragments traded for a bonus or free spins).
	/// </summary>
	public class TradeSource : Winning
	{
	}
}
