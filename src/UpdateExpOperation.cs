/*
 * Operation that refreshes the experience display from the user's current Exp, shows "Good Luck!",
 * and then finishes immediately.
 */
using UnityEngine;
using System.Collections;

public class UpdateExpOperation : MachineViewOperation
{
	public UpdateExpOperation(SimpleMachineView view) : base(view)
	{
			
	}

	protected override IEnumerator Process()
	{
		View.Root.UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false, 0);
		View.Root.UI.CurrentSlotMachineUI.ShowMessage("Good Luck!");
		yield break;
	}
}
