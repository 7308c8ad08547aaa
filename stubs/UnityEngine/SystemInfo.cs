// Stand-in for UnityEngine.SystemInfo (Unity engine): this machine, as a desktop device.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// Stable for this machine: the SHA-1 of its name, in hex.
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
		}

		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static string deviceModel { get { return "Stand-in (" + RuntimeInformation.OSArchitecture + ")"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int maxTextureSize { get { return 8192; } }

		// Megabytes of memory available to this process.
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}
	}
}
