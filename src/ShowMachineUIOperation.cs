/*
 * Activates or deactivates the current slot machine UI object when the operation completes or is
 * skipped, and does nothing if no UILogic or machine UI is present.
 */
using UnityEngine;

public class ShowMachineUIOperation : MachineOperation
{
    public ShowMachineUIOperation(bool visible)
    {
        Skippable = true;
        Visible = visible;
    }
    
    private bool Visible { get; set; }

    protected override void OnSkippedOrCompleted()
    {
        UILogic uiLogic = Object.FindObjectOfType<UILogic>();

        if (uiLogic == null)
            return;

        if (uiLogic.CurrentSlotMachineUI == null)
            return;

        uiLogic.CurrentSlotMachineUI.gameObject.SetActive(Visible);
    }
}
