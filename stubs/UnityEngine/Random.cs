// Stand-in for UnityEngine.Random (Unity engine): backed by System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random Source = new System.Random();

		static float Next()
		{
			lock (Source)
			{
				return (float)Source.NextDouble();
			}
		}

		// Integer range: max is excluded (min returned when max <= min).
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			lock (Source)
			{
				return Source.Next(min, max);
			}
		}

		// Float range: max is included.
		public static float Range(float min, float max) { return min + (max - min) * Next(); }

		public static float RandomRange(float min, float max) { return Range(min, max); }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Next() * 2f - 1f, Next() * 2f - 1f, Next() * 2f - 1f);
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}
	}
}
