using UnityEngine;
using System.Collections;

// see ChallengesCarouselLogic.cs for example
public class PurchaseSweetenerCarouselLogic : MonoBehaviour 
{
	public tk2dUIItem Button;
	
	// Use this for initialization
	void Start () 
	{
		Button.OnClick += () => {
			var ui = FindObjectOfType<UILogic>(); 
			if (ui != null) {
				// The dialog is created and initialised first, then queued explicitly.
				var dialog = ui.DialogManager.CreateDialog<PurchaseSweetenerDialog>("PurchaseSweetenerDialog");
				dialog.init("LobbyClick");
				// queue the purchase dialog
				ui.DialogManager.Queue(dialog);
			}
		};
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
