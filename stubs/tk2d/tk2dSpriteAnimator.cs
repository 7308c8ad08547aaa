// Stand-in for tk2dSpriteAnimator (2D Toolkit): keeps its library and the clip it plays; no frames are shown.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField] tk2dSpriteAnimation library;
	tk2dSpriteAnimationClip currentClip;

	public tk2dSpriteAnimation Library { get { return library; } set { library = value; } }

	// As tk2d, a name the library lacks plays nothing.
	public void Play(string name)
	{
		currentClip = null;
		if (library == null || library.clips == null)
		{
			return;
		}
		foreach (tk2dSpriteAnimationClip clip in library.clips)
		{
			if (clip != null && clip.name == name)
			{
				currentClip = clip;
				return;
			}
		}
		Debug.LogWarning("Unable to find clip named '" + name + "' in library");
	}

	public void Stop()
	{
		currentClip = null;
	}
}
