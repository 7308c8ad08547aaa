using UnityEngine;

/// <summary>
/// The machine loaded from a downloaded asset bundle. While a remote machine is played its configs,
/// prefabs and sounds are read from LatestLoader.Bundle; LatestLoader is null for machines shipped in Resources.
/// </summary>
public class SlotLoader
{
	/// <summary>Loader of the machine being played from a bundle; null = use Resources</summary>
	public static SlotLoader LatestLoader;

	/// <summary>Name of the machine loaded from a bundle</summary>
	public static string LatestMachine;

	public SlotLoader(string machineName, AssetBundle bundle, Object machineAsset)
	{
		MachineName = machineName;
		Bundle = bundle;
		MachineAsset = machineAsset;
	}

	public string MachineName { get; private set; }

	public AssetBundle Bundle { get; private set; }

	/// <summary>The machine's main asset ("&lt;machine&gt;Machine"), null if the bundle has none</summary>
	public Object MachineAsset { get; private set; }

	/// <summary>
	/// Makes this the machine the next slot scene plays
	/// </summary>
	public static void SetLatest(SlotLoader loader)
	{
		if (LatestLoader != null && LatestLoader != loader)
		{
			LatestLoader.Cleanup();
		}

		LatestLoader = loader;
		LatestMachine = loader != null ? loader.MachineName : null;
	}

	/// <summary>
	/// Unloads the bundle and everything loaded from it
	/// </summary>
	public void Cleanup()
	{
		if (Bundle != null)
		{
			Bundle.Unload(true);
			Bundle = null;
		}

		MachineAsset = null;
	}
}
