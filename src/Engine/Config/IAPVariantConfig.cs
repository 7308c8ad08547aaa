/*
 * An empty class with no members; it holds no settings.
 */
namespace Engine.Config
{
	public class IAPVariantConfig
	{
	}
}
