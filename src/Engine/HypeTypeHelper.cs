/*
 * Yields every HypeType value in order of underlying value, so callers can loop over all hype
 * kinds.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	public static class HypeTypeHelper
	{
		public static IEnumerable<HypeType> AllTypes()
		{
			foreach (HypeType type in Enum.GetValues(typeof(HypeType)))
			{
				yield return type;
			}
		}
	}
}
