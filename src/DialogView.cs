/*
 * Base dialog. Close runs once: it tells the scene's DialogManager the dialog is gone, then
 * deactivates and destroys it; any later call does nothing.
 */
using UnityEngine;

public class DialogView : MonoBehaviour
{
	public bool animateIn;

	private bool closed;

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		if (closed)
		{
			return;
		}
		closed = true;

		UILogic uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
		if (uiLogic != null && uiLogic.DialogManager != null)
		{
			uiLogic.DialogManager.OnCloseDialog(this);
		}

		gameObject.SetActive(false);
		Destroy(gameObject);
	}
}
