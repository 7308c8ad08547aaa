/*
 * Bridges an Android-side memory monitor into Unity. Start registers this object's name and the
 * LowMemoryCallback method name with a Java proxy class, so native code can later call back with a
 * memory report string. Both that callback and the static GetCurrentMemoryStatus pass the string
 * through ParseStatus, which expects three pipe-separated integers: free, reserved and max bytes.
 * The callback converts these to megabytes and logs a QoS memory warning event with the scene,
 * uptime and latest machine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MemoryTracker : MonoBehaviour
{
    public const float SIZE_MB = 1024f * 1024f;

    public void Start()
    {
        // The component and its GameObject both survive scene loads, so the object registered for
        // native callbacks still exists after scene changes.
        DontDestroyOnLoad(this);
        DontDestroyOnLoad(gameObject);

        using(var proxy = new AndroidJavaClass("com.calretro.memorytracker.MemoryTrackerProxy"))
        {
            proxy.CallStatic("setLowMemoryCallbackInfo", gameObject.name, "LowMemoryCallback");
            Debug.LogWarning("Called setLowMemoryCallbackInfo!");
        }
    }
    
    public void LowMemoryCallback(string memoryInfo)
    {
        var status = ParseStatus(memoryInfo);
        Debug.LogWarning(string.Format(
            "Received low memory warning!\nFree: {0}\nReserved: {1}\nMax: {2}",
            status.FreeBytes,
            status.ReservedBytes,
            status.MaxBytes));

        // SIZE_MB is 1048576, so for example 524288000 reserved bytes become 500 MB.
        float reservedMb = status.ReservedBytes / SIZE_MB;
        float freeMb = status.FreeBytes / SIZE_MB;
        // When the native max is zero or negative, this falls back to SystemInfo.systemMemorySize,
        // which Unity already reports in megabytes.
        float systemMemoryMb = status.MaxBytes > 0 ? status.MaxBytes / SIZE_MB : SystemInfo.systemMemorySize;

        var eventData = new Dictionary<string, object>()
        {
            { "scene", Application.loadedLevelName },
            { "uptime", Time.realtimeSinceStartup },
            { "latestMachine", string.IsNullOrEmpty(SlotLoader.LatestMachine) ? "none" : SlotLoader.LatestMachine },
            { "systemReserved", reservedMb },
            { "systemFree", freeMb },
            { "systemMemorySize", systemMemoryMb },
            { "percentSystemUsed", reservedMb / systemMemoryMb }
        };

        StatsManager.Instance.LogEvent("QoSMemoryWarning", eventData, false, 0L, false, 0d);
    }

    public static MemoryStatus GetCurrentMemoryStatus()
    {
        using(var proxy = new AndroidJavaClass("com.calretro.memorytracker.MemoryTrackerProxy"))
        {
            string statusStr = proxy.CallStatic<string>("getMemoryStatus");

            var status = ParseStatus(statusStr);

            return status;
        }
    }

    protected static MemoryStatus ParseStatus(string statusString)
    {
        if (!string.IsNullOrEmpty(statusString))
        {
            // The expected form is "free|reserved|max", e.g. "1000|2000|4000"; any other field
            // count returns null, and Convert.ToInt64 throws on a non-numeric field.
            var statusComponents = statusString.Split('|');
            
            if (statusComponents.Length == 3)
            {
                var status = new MemoryStatus()
                {
                    FreeBytes = Convert.ToInt64(statusComponents[0]),
                    ReservedBytes = Convert.ToInt64(statusComponents[1]),
                    MaxBytes = Convert.ToInt64(statusComponents[2])
                };
                
                return status;
            }
        }

        return null;
    }

    public class MemoryStatus
    {
        public long FreeBytes;
        public long ReservedBytes;
        public long MaxBytes;
    }
}
