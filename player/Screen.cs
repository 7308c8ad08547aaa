// What the player shows: the scene's active objects as an indented tree, with the text
// of each tk2dTextMesh, the sprite of each sprite, the fill of each progress bar and a mark on each button.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Multispin.Player
{
	public static class Screen
	{
		public static string Print()
		{
			StringBuilder text = new StringBuilder("scene " + Application.loadedLevelName + "\n");
			foreach (GameObject root in PlayerLoop.RootObjects)
			{
				Print(root, 1, text);
			}
			return text.ToString();
		}

		/// <summary>Prints an active object when it or something under it shows anything.</summary>
		static bool Print(GameObject go, int depth, StringBuilder text)
		{
			if (!go.activeSelf)
			{
				return false;
			}
			StringBuilder below = new StringBuilder();
			bool shown = false;
			for (int i = 0; i < go.transform.childCount; i++)
			{
				shown |= Print(go.transform.GetChild(i).gameObject, depth + 1, below);
			}
			string what = Describe(go);
			if (!shown && what.Length == 0)
			{
				return false;
			}
			text.Append(new string(' ', depth * 2)).Append(go.name).Append(what).Append('\n').Append(below);
			return true;
		}

		static string Describe(GameObject go)
		{
			List<string> parts = new List<string>();
			tk2dUIItem item = go.GetComponent<tk2dUIItem>();
			if (item != null && item.enabled)
			{
				parts.Add("[button]");
			}
			tk2dTextMesh mesh = go.GetComponent<tk2dTextMesh>();
			if (mesh != null && !string.IsNullOrEmpty(mesh.text))
			{
				parts.Add("\"" + mesh.text.Replace("\n", "\\n") + "\"");
			}
			tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
			if (sprite != null && sprite.enabled && sprite.CurrentSprite != null && !string.IsNullOrEmpty(sprite.CurrentSprite.name))
			{
				parts.Add("<" + sprite.CurrentSprite.name + ">");
			}
			tk2dUIProgressBar bar = go.GetComponent<tk2dUIProgressBar>();
			if (bar != null)
			{
				parts.Add("{" + (int)System.Math.Round(bar.Value * 100) + "%}");
			}
			return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
		}
	}
}
