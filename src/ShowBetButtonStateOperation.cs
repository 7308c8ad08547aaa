/*
 * Shows or hides the bet buttons of the current slot machine UI when the operation completes or is
 * skipped.
 */
using UnityEngine;

public class ShowBetButtonStateOperation : MachineOperation
{
    public ShowBetButtonStateOperation(SimpleMachineFeature view, bool visible)
    {
        View = view;
        Visible = visible;
    }
    
    public bool Visible { get; set; }
    public SimpleMachineFeature View { get; set; }

    protected override void OnSkippedOrCompleted()
    {
        View.Root.UI.CurrentSlotMachineUI.SetBetButtonStates(Visible);
    }
}
