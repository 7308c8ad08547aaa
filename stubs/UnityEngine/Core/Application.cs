// Stand-in for UnityEngine.Application (Unity engine): level loading (through PlayerLoop), quitting, the data folder
// (setting MULTISPIN_DATA, default ~/.multispin), the frame rate; OpenURL only logs.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;

		// The network is up; hosts other than this machine fail through WWW as offline ones do.
		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("MULTISPIN_DATA");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".multispin");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string loadedLevelName
		{
			get { return PlayerLoop.levelName ?? (PlayerLoop.SceneNames != null && PlayerLoop.SceneNames.Length > 0 ? PlayerLoop.SceneNames[0] : ""); }
		}

		// Takes effect at the end of the frame, as in Unity.
		public static void LoadLevel(string name)
		{
			PlayerLoop.RequestLevel(name);
		}

		public static void LoadLevel(int index)
		{
			string name = PlayerLoop.SceneName(index);
			if (name != null)
			{
				PlayerLoop.RequestLevel(name);
			}
		}

		// Builds that scene beside the current one at the end of the frame.
		public static AsyncOperation LoadLevelAdditiveAsync(int index)
		{
			string name = PlayerLoop.SceneName(index);
			return name == null ? new AsyncOperation { done = true } : PlayerLoop.RequestAdditiveLevel(name);
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		// OnApplicationQuit goes to the live behaviours; the player stops at its next command.
		public static void Quit()
		{
			PlayerLoop.RequestQuit();
		}
	}
}
