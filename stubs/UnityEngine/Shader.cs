// Stand-in for UnityEngine.Shader (Unity engine): a named shader, nothing compiled.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> Named = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			lock (Named)
			{
				Shader shader;
				if (!Named.TryGetValue(name, out shader))
				{
					shader = new Shader { name = name };
					Named[name] = shader;
				}
				return shader;
			}
		}
	}
}
