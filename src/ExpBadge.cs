using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Badge by the lobby's level bar while experience is boosted: shows the multiplier and pulses.
/// </summary>
public class ExpBadge : MonoBehaviour
{
	public tk2dTextMesh MultiplierText;
	public float PulseScale = 0.1f;

	private Tweener pulse;

	public double Multiplier { get; private set; }

	public void Init(double multiplier)
	{
		Multiplier = multiplier;
		if (MultiplierText != null)
		{
			MultiplierText.text = string.Format("{0:0.##}X XP", multiplier);
			MultiplierText.Commit();
		}

		if (pulse == null)
		{
			pulse = HOTween.To(transform, 0.6f, new TweenParms()
				.Prop("localScale", new Vector3(PulseScale, PulseScale, 0f), true)
				.Loops(-1, LoopType.Yoyo)
				.Ease(EaseType.EaseInOutSine));
		}
	}

	void OnDestroy()
	{
		if (pulse != null)
		{
			pulse.Kill();
			pulse = null;
		}
	}
}
