/*
 * Operation that finishes after a fixed number of seconds of Unity's scaled game time and can
 * optionally be skipped.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class WaitOperation : MachineOperation
{
    public WaitOperation(float seconds, bool skippable = true)
    {
        Seconds = seconds;
        Skippable = skippable;
    }

    private float Seconds { get; set; }

    protected override IEnumerator Process()
    {
        yield return new WaitForSeconds(Seconds);
    }
}
