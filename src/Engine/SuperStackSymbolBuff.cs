/*
 * Adds no members; GetWindow places it like any StickySymbolBuff.
 */
namespace Engine
{
	public class SuperStackSymbolBuff : StickySymbolBuff
	{
	}
}
