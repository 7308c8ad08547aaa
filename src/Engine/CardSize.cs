/*
 * Six card sizes, with underlying values 0 (Single) to 5 (Tall).
 */
namespace Engine
{
	public enum CardSize
	{
		Single,
		Half,
		Big,
		Hidden,
		Small,
		Tall
	}
}
