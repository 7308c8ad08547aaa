/*
 * Runs a pick-one screen for a free-spin transition. Init resets each option button to full colour
 * with its first child hidden. The first click dims every button, restores the picked one, shows
 * its child with Data.PickedValue as text, plays a coin sound and, three seconds later, reports
 * completion to Data. Later clicks do nothing until Init runs again.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;


public class TempleGatesFreespinTransition : MonoBehaviour 
{

	public tk2dUIItem[] OptionButtons;
	List<GameObject> TempAssets;
	bool done;
	PickRewardTransitionDialog Data;

	// Use this for initialization
	void Start () 
	{
		foreach (var btn in OptionButtons)
		{
			// Each handler captures its own button through this copy.
			var temp = btn;
			btn.OnClick += () => {Clicked(temp);};
		}
	}

	public void Init(PickRewardTransitionDialog data)
	{
		Data = data;
		done = false;
		TempAssets = new List<GameObject>();

		foreach (var btn in OptionButtons)
		{
			var sprite = btn.GetComponentInChildren<tk2dSprite>();
			sprite.color = new Color(1, 1, 1, 1);
			btn.gameObject.transform.GetChild(0).gameObject.SetActive(false);
		}
	}

	void Clicked(tk2dUIItem button)
	{
		if (!done)
		{
			foreach (var btn in OptionButtons)
			{
				var sprite = btn.GetComponentInChildren<tk2dSprite>();
				sprite.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}

			var valueText = button.GetComponentInChildren<tk2dTextMesh>();
			var pickedSprite = button.GetComponentInChildren<tk2dSprite>();
			pickedSprite.color = new Color(1, 1, 1, 1);
			button.gameObject.transform.GetChild(0).gameObject.SetActive(true);
			valueText.text = Data.PickedValue;
			valueText.Commit();
			SlotsAudioManager.Instance.PlaySound("GetCoin", SlotLoader.LatestMachine);
			
			Invoke("RaiseComplete", 3f);
			done = true;
		}
	}

	void RaiseComplete()
	{
		Data.RaiseComplete();
	}

}
