/*
 * Wraps a sliced background and a label, and remembers the last background sprite name so callers
 * can read it back.
 */
using UnityEngine;

public class GenericButton : MonoBehaviour
{
	public tk2dSlicedSprite Background;
	public tk2dTextMesh Text;

	public string BackgroundId { get; private set; }

	public void SetBackground(string sprite)
	{
		BackgroundId = sprite;
		Background.SetSprite(sprite);
	}

	public void SetText(string text)
	{
		Text.text = text;
		Text.Commit();
	}
}
