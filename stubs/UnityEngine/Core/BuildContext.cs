// Stand-in only: a scene, prefab template or clone being built; what is created inside waits for its end.
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class BuildContext
	{
		internal readonly bool template;    // a prefab template: its objects are not live
		internal readonly List<Component> created = new List<Component>();

		internal BuildContext(bool template)
		{
			this.template = template;
		}
	}
}
