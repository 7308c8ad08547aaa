// Stand-in for UnityEngine.LayerMask (Unity engine): the project's layer names.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "TouchLayer" };

		// The layer's index, or -1 for a name the project does not define.
		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Layers, layerName);
		}
	}
}
