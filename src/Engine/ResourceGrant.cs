namespace Engine
{
	/// <summary>
	/// A jackpot or resource (Fire, Water, Lightning, ...) a spin granted besides its line wins.
	/// </summary>
	public class ResourceGrant : Winning
	{
	}
}
