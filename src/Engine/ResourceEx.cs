/*
 * Sums Count over every resource whose Name equals name exactly; a null list gives 0 and null
 * entries are skipped.
 */
using System.Collections.Generic;

namespace Engine
{
	public static class ResourceEx
	{
		public static double SumResource(this IEnumerable<Resource> list, string name)
		{
			double sum = 0;
			if (list == null)
			{
				return sum;
			}

			foreach (Resource r in list)
			{
				if (r != null && r.Name == name)
				{
					sum += r.Count;
				}
			}
			return sum;
		}
	}
}
