/*
 * Places the object and sets its text, then runs two tweens of equal Duration: the text colour
 * fades to zero alpha while the object rises by RiseDistance. When the rise completes it destroys
 * the object, so each instance fires only once.
 */
using Holoville.HOTween;
using UnityEngine;

public class FlyupText : MonoBehaviour
{
	public tk2dTextMesh TextMesh;
	public float RiseDistance = 60f;
	public float Duration = 1.5f;

	/// <summary>
	/// Show text at position, rise and fade out, then go away
	/// </summary>
	public void Fire(string text, Vector3 position)
	{
		transform.position = position;

		if (TextMesh != null)
		{
			TextMesh.text = text;
			TextMesh.Commit();

			Color faded = TextMesh.color;
			faded.a = 0f;
			HOTween.To(TextMesh, Duration, new TweenParms().Prop("color", faded).Ease(EaseType.EaseInQuad));
		}

		HOTween.To(transform, Duration, new TweenParms()
			.Prop("position", position + new Vector3(0, RiseDistance, 0))
			.Ease(EaseType.EaseOutQuad)
			.OnComplete(() => Destroy(gameObject)));
	}
}
