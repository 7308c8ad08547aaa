/*
 * Applies a spin button state and free-spin text to the current slot machine UI when the operation
 * completes or is skipped.
 */
using UnityEngine;

public class SetSpinButtonStateOperation : MachineOperation
{
    public SetSpinButtonStateOperation(SimpleMachineFeature view, string buttonState = null, string freespinText = "")
    {
        View = view;
        State = buttonState;
        FreeSpinText = freespinText;
    }
    
    private string State { get; set; }
    private string FreeSpinText { get; set; }
    private SimpleMachineFeature View { get; set; }
    
    protected override void OnSkippedOrCompleted()
    {
        View.Root.ButtonStateOverride = State;
        // The override stored on the root keeps a null state, while the UI receives "default" in
        // its place.
        View.Root.UI.CurrentSlotMachineUI.SetSpinButtonState(State ?? "default", FreeSpinText);
    }
}
