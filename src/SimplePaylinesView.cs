using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The paylines drawn over a simple machine's reels, one object per line, shown one at a time or together.
/// </summary>
public class SimplePaylinesView : MonoBehaviour
{
	/// <summary>
	/// Sprite of line n is this followed by n (from 1)
	/// </summary>
	private const string LineSpritePrefix = "payline_";

	private List<GameObject> Lines = new List<GameObject>();

	/// <summary>
	/// Makes one hidden line object for each payline of the machine.
	/// </summary>
	public void Setup(List<Payline> paylines)
	{
		foreach (GameObject line in Lines)
		{
			Destroy(line);
		}
		Lines.Clear();

		for (int i = 0; i < paylines.Count; i++)
		{
			GameObject line = new GameObject("Line" + (i + 1));
			line.transform.SetParent(transform, false);
			line.AddComponent<tk2dSprite>().SetSprite(LineSpritePrefix + (i + 1));
			line.SetActive(false);
			Lines.Add(line);
		}
	}

	public void HideAllLines()
	{
		foreach (GameObject line in Lines)
		{
			line.SetActive(false);
		}
	}

	public void ShowLine(int index)
	{
		if (index >= 0 && index < Lines.Count)
		{
			Lines[index].SetActive(true);
		}
	}
}
