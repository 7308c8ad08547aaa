/*
 * Drives a map where each map button toggles the action button at the same index. Only the first
 * action button is shown at start. Opening an action button hides all the others and grows it from
 * 0.3 to full scale with an overshooting ease. Clicking its map button again hides every action
 * button. MapButton only relays Clicked when something calls RaiseClicked.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class MapManager : MonoBehaviour {

	public MapButton[] ActionButtons;
	public MapButton[] MapButtons;

	public SlotMachineView[] SlotMachines;

	void Start () {
		for (int i = 0; i < ActionButtons.Length; i++) {
			MapButton button = ActionButtons[i];
			// The loop index is copied so each closure keeps its own index rather than the shared
			// loop variable.
			var j = i;
			button.Clicked += delegate(object s, EventArgs e) {
				if(SlotMachines.Length > j) {					
				}
			};
		}

		HideAllButtons();
		ShowButton(0);
		for (int i = 0; i < MapButtons.Length; i++) {
			MapButton button = MapButtons[i];
			var j = i;
			
			button.Clicked += delegate(object s, EventArgs e) {
				// This must be read before HideAllButtons, which deactivates the button being
				// tested. Each map button index needs a matching action button.
				var wasShown = ActionButtons[j].gameObject.activeSelf;
				HideAllButtons();
				if(!wasShown) {
					ShowButton(j);
				} else {
					// wasShown is true here, so this sets the button inactive, which
					// HideAllButtons has already done.
					ActionButtons[j].gameObject.SetActive(!wasShown);
				}
			};
		}
	}

	void HideAllButtons() {
		for (int i = 0; i < ActionButtons.Length; i++) {
			MapButton button = ActionButtons[i];
			button.gameObject.SetActive(false);
		}
	}

	void ShowButton(int index) {
		ActionButtons[index].gameObject.SetActive(true);
		ActionButtons[index].transform.localScale = new Vector3(.3f, .3f, .3f);
		HOTween.To(ActionButtons[index].transform, .5f, new TweenParms()
			.Prop("localScale", new Vector3(1f, 1f, 1f))
			.Ease(EaseType.EaseOutBack)
			);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
public class MapButton : MonoBehaviour {
	public event EventHandler Clicked;

	void Start () {
	}

	void Update () {
	}

	public void RaiseClicked() {
		if (Clicked != null) {
			Clicked(this, EventArgs.Empty);
		}
	}
}
