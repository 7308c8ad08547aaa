using UnityEngine;

/// <summary>
/// Loader of the "Slot" scene: puts up the machine the lobby chose (LoadTarget.MachineName) from its prefab
/// "&lt;machine&gt;Machine" (its game logic, screens and background), out of the machine's bundle when it was
/// downloaded (SlotLoader.LatestLoader), else out of Resources. The machine's views read its config by the
/// names their prefab gives them.
/// </summary>
public class SlotMachineLoader : MonoBehaviour
{
	public const string MachinePrefabSuffix = "Machine";

	void Awake()
	{
		LoadTarget target = (LoadTarget)FindObjectOfType(typeof(LoadTarget));
		string machineName = target != null ? target.MachineName : null;

		GameObject machine = null;
		if (!string.IsNullOrEmpty(machineName))
		{
			SlotLoader loader = SlotLoader.LatestLoader;
			if (loader != null && loader.MachineName == machineName)
			{
				machine = loader.MachineAsset as GameObject ?? loader.Bundle.LoadAsset<GameObject>(machineName + MachinePrefabSuffix);
			}
			else
			{
				machine = Resources.Load<GameObject>(machineName + MachinePrefabSuffix);
			}
		}

		if (machine == null)
		{
			Debug.LogError("No machine " + machineName + " to play");
			Application.LoadLevel("LobbyLoader");
			return;
		}

		Instantiate(machine).name = machineName;
	}
}
