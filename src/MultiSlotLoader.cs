using Engine;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loader for MultiSlots
/// </summary>
public class MultiSlotLoader : MonoBehaviour
{
    /// <summary>
    /// Set by the lobby when this is loading
    /// </summary>
    public static string TargetMachine { get; set; }
    /// <summary>
    /// The overall config object for this multi-machine
    /// </summary>
    private MultiMachineConfig MultiMachineConfig { get; set; }
    /// <summary>
    /// This is shared across all individual machines, and holds the opaque configuration for each individual machine
    /// NOTE: Not worrying about updating this with config changes for now - will force a re-launch for now
    /// </summary>
    private Dictionary<string, SingleLineSlotConfig> SlotConfigMap = new Dictionary<string, SingleLineSlotConfig>();
    public LoadingBar LoadingBar;

    /// <summary>
    /// Validates the multi-machine config before any loading starts. Any failure logs the error and
    /// returns to the lobby.
    /// </summary>
    void Start()
    {
        StatsManager.Instance.QuickEvent("MachineLoad_Started", false);

        // 0% loaded
        LoadingBar.Value = 0;
        
        // Load config using a naming convention
        try
        {
            // Every resource name is derived from TargetMachine. For example, "Foo" loads
            // "FooConfig" here and "FooMachine" as the prefab.
            if (String.IsNullOrEmpty(TargetMachine))
            {
                throw new Exception(String.Format("Invalid TargetMachine"));
            }

            var configResourceName = String.Format("{0}Config", TargetMachine);
            var configObject = Resources.Load<TextAsset>(configResourceName);

            if (configObject == null || String.IsNullOrEmpty(configObject.text))
            {
                throw new Exception(String.Format("Bad Resource Name: {0}", configResourceName));
            }

            MultiMachineConfig = JsonConvert.DeserializeObject<MultiMachineConfig>(configObject.text);

            if (MultiMachineConfig == null)
            {
                throw new NullReferenceException(string.Format("Deserialized {0} to null", configResourceName));
            }

            if (MultiMachineConfig.MachineLayout == null || MultiMachineConfig.MachineLayout.Count == 0)
            {
                throw new Exception("No machines defined");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to load and parse MultiMachineConfig: " + ex.Message);
            // The return keeps LoadMachines from starting with a missing or empty config.
            Application.LoadLevel("LobbyLoader");
            return;
        }

        StartCoroutine(LoadMachines());
    }

    private IEnumerator LoadMachines()
    {
        // Our loading steps: 
        // Load individual machine configs - 1 segment each
        // Initalize each individual machine logic - 1 segment each
        // Load multi machine prefab - 1 segment
        var machineNames = MultiMachineConfig.GetMachineNames();
        var machinesToLoad = machineNames.Length;
        // Loading is split into one segment for the prefab, one per config and one per created
        // machine. For example, 3 machines give 7 segments of 1/7 each.
        var loadingSegments = (machinesToLoad * 2) + 1;
        var segmentSize = 1f / loadingSegments;
        
        // Kick off loading MultiMachinePrefab
        var machinePrefabName = String.Format("{0}Machine", TargetMachine);
        // The prefab fills segment 0, so progress moves only within the first segment while it
        // loads.
        var request = Resources.LoadAsync<GameObject>(machinePrefabName);
        while (!request.isDone)
        {
            LoadingBar.Value = segmentSize * request.progress;
            yield return null;
        }

        if (request.asset == null)
        {
            Debug.LogError(string.Format("Failed to load machine prefab {0}", machinePrefabName));
            Application.LoadLevel("LobbyLoader");
            yield break;
        }

        var machinePrefab = request.asset as GameObject;
            
        LoadingBar.Value = segmentSize;
        
        // Load individual machine configs
        Debug.Log("Loading Machine Configs: " + String.Join(", ", machineNames));

        for (int i = 0; i < machinesToLoad; i++)
        {
            var name = machineNames[i];

            var configName = name + "_config_new";

            request = Resources.LoadAsync(configName);
            while(!request.isDone)
            {
                // Config i fills segment i + 1, because segment 0 belongs to the prefab. For
                // example, with 3 machines, config 0 moves the bar from 1/7 to 2/7.
                LoadingBar.Value = ((i+1) * segmentSize) + (segmentSize * request.progress);
                yield return null;
            }

            if (request.asset == null)
            {
                Debug.LogError(string.Format("Failed to load machine config: {0}", configName));
                Application.LoadLevel("LobbyLoader");
                yield break;
            }

            var textAsset = (TextAsset) request.asset;
            using (MemoryStream stream = new MemoryStream(textAsset.bytes))
            {
                var slotConfig = new SingleLineSlotConfig(stream);
                // Entries are keyed by machine name. Every name used in MachineLayout must appear
                // in GetMachineNames, or the lookup below throws KeyNotFoundException.
                SlotConfigMap[name] = slotConfig;

                // HACK: Override the designer's config for a bit
                slotConfig.AllowDuplicateResultsForLosses = true;
            }
        }

        // SLOW PART: Initialize an individual machine for each machine left to right, bottom to top
        var machines = new List<SingleLineSlotMachine>();
        foreach (var row in MultiMachineConfig.MachineLayout)
        {
            foreach (var machineName in row)
            {
                Debug.Log("Creating Machine: " + machineName);
                // Only the first created machine is compared against. Repeats of the first machine
                // are cloned, while any other name, even a repeat, is built fresh from its config.
                if (machines.Count == 0 || machines[0].Config.Name != machineName)
                {
                    // Create it if we didn't already
                    machines.Add(new SingleLineSlotMachine(SlotConfigMap[machineName]));
                }
                else
                {
                    // Copy it if it has valid state to copy from
                    machines.Add(machines[0].Clone());
                }
                
                // Update progress bar
                LoadingBar.Value = ((machinesToLoad + 1) * segmentSize) + (machines.Count * segmentSize);
                // Yielding once per machine lets the loading bar redraw between the slow
                // constructions. With 3 names and 3 layout entries, the bar ends at 4/7 + 3/7 = 1.
                yield return null;
            }
        }

        // Instantiate a MultiMachineView
        var slotView = Instantiate(machinePrefab.GetComponent<MultiSlotView>()) as MultiSlotView;

        // This is null when the loaded prefab has no MultiSlotView component.
        if (slotView == null)
        {
            Debug.LogError(string.Format("Failed to instantiate MultiSlotView in multi-machine prefab: {0}", machinePrefabName));
            Application.LoadLevel("LobbyLoader");
            yield break;
        }

        // Create a Multi-Machine GameLogic and make it available to the corresponding SlotViews (they are hooked up in the Inspector)
        slotView.GameLogic = new MultiGameLogic(MultiMachineConfig, machines);

        // Wait for Start() to execute in SlotView
        yield return new WaitForEndOfFrame();
  
        // Change active view
        gameObject.SetActive(false);

        // This runs only after the view has been given its GameLogic and this loader has been
        // deactivated.
        ChallengeManager.Instance.OnEnterMachine(TargetMachine);

        // Wait for anything to finish happening
        yield return null;
    }
}
