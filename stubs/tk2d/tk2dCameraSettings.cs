// Stand-in for tk2dCameraSettings (2D Toolkit): a tk2dCamera's projection settings.
using System;

[Serializable]
public class tk2dCameraSettings
{
	public float orthographicSize = 10f;
}
