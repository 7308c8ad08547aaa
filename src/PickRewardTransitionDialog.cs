/*
 * Transition dialog carrying one picked value and a list of unpicked values.
 */
using Engine;
using UnityEngine;
using System.Collections.Generic;

public class PickRewardTransitionDialog : TransitionDialog
{
    public PickRewardTransitionDialog() { }

    public string PickedValue { get; set; }
    public List<string> UnpickedValue { get; set; }
}
