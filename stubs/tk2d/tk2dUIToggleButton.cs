// Stand-in for tk2dUIToggleButton (2D Toolkit): an on/off button; a click on its item flips IsOn.
using System;
using UnityEngine;

public class tk2dUIToggleButton : MonoBehaviour
{
	[SerializeField] bool isOn = true;
	// tk2d's uiItem is set in the inspector and is the item on the same object; it is taken from
	// there (added if missing) so that the button can be clicked by its object's name.
	tk2dUIItem uiItem;

	public event Action<tk2dUIToggleButton> OnToggle;

	public bool IsOn
	{
		get { return isOn; }
		set
		{
			if (isOn != value)
			{
				isOn = value;
				if (OnToggle != null)
				{
					OnToggle(this);
				}
			}
		}
	}

	void Awake()
	{
		uiItem = GetComponent<tk2dUIItem>();
		if (uiItem == null)
		{
			uiItem = gameObject.AddComponent<tk2dUIItem>();
		}
	}

	void OnEnable()
	{
		uiItem.OnClick += ButtonClick;
	}

	void OnDisable()
	{
		uiItem.OnClick -= ButtonClick;
	}

	void ButtonClick()
	{
		IsOn = !IsOn;
	}
}
