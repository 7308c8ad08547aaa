// Stand-in for UnityEngine.Camera (Unity engine): settings kept, nothing rendered.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }
		public float orthographicSize { get; set; } = 5f;

		// The first enabled camera tagged "MainCamera" on an active object, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.enabled)
					{
						if (camera.tag == "MainCamera")
						{
							return camera;
						}
						first = first ?? camera;
					}
				}
				return first;
			}
		}

		public void Render()
		{
		}

		// As an orthographic camera: the ray starts at the screen point on the near plane and looks forward.
		public Ray ScreenPointToRay(Vector3 position)
		{
			float w = targetTexture != null ? targetTexture.width : Screen.width;
			float h = targetTexture != null ? targetTexture.height : Screen.height;
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * w / h;
			Vector3 local = new Vector3((position.x / w * 2f - 1f) * halfWidth, (position.y / h * 2f - 1f) * halfHeight, 0.3f);
			Quaternion rotation = transform.rotation;
			return new Ray(transform.position + rotation * local, rotation * Vector3.forward);
		}
	}
}
