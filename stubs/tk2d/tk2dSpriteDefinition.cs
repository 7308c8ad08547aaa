// Stand-in for tk2dSpriteDefinition (2D Toolkit): one sprite of a collection: its name and size.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public string name = "";
	// Centre and size in local units; zero for a sprite known only by name.
	[SerializeField] internal Bounds untrimmedBounds;

	public Bounds GetUntrimmedBounds()
	{
		return untrimmedBounds;
	}
}
