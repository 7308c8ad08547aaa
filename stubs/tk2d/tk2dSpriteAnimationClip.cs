// Stand-in for tk2dSpriteAnimationClip (2D Toolkit): one clip of a library, known by its name; no frames.
using System;

[Serializable]
public class tk2dSpriteAnimationClip
{
	public string name = "Default";
}
