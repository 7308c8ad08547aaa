// Stand-in for tk2dUIProgressBar (2D Toolkit): keeps its value (0 to 1); nothing is drawn.
using UnityEngine;

public class tk2dUIProgressBar : MonoBehaviour
{
	[SerializeField] float percent;

	public float Value { get { return percent; } set { percent = Mathf.Clamp01(value); } }
}
