// Stand-in for tk2dCamera (2D Toolkit): the 2D camera; holds its native resolution and settings.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	static tk2dCamera inst;

	public int nativeResolutionWidth = 960;
	[SerializeField] tk2dCameraSettings cameraSettings = new tk2dCameraSettings();

	// The last tk2dCamera woken.
	public static tk2dCamera Instance { get { return inst; } }

	public tk2dCameraSettings CameraSettings { get { return cameraSettings; } }

	// The resolution rendered at: the screen's.
	public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }

	// tk2d requires a Camera beside it (the game casts rays through it).
	void Awake()
	{
		if (GetComponent<Camera>() == null)
		{
			gameObject.AddComponent<Camera>();
		}
		inst = this;
	}

	void OnDestroy()
	{
		if (inst == this)
		{
			inst = null;
		}
	}
}
