// Stand-in for tk2dUIItem (2D Toolkit): a button; the player presses it with the Simulate methods and it raises its events as a touch would.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	// tk2d's inspector message targets are left out: the game's editor-wired handlers are bound to
	// OnClick by the engine stand-in (UnityEngine.ClickBinding).
	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnClickUIItem;

	// Stand-in only: a touch goes down on the item.
	public void SimulateDown()
	{
		if (!CanBeTouched())
		{
			return;
		}
		if (OnDown != null)
		{
			OnDown();
		}
	}

	// Stand-in only: the touch lifts: up, then click if it lifts over the item, then release.
	public void SimulateRelease(bool click)
	{
		if (!CanBeTouched())
		{
			return;
		}
		if (OnUp != null)
		{
			OnUp();
		}
		if (click)
		{
			if (OnClick != null)
			{
				OnClick();
			}
			if (OnClickUIItem != null)
			{
				OnClickUIItem(this);
			}
		}
		if (OnRelease != null)
		{
			OnRelease();
		}
	}

	// Down, up, click, release, as tk2d's SimulateClick.
	public void SimulateClick()
	{
		if (!CanBeTouched())
		{
			return;
		}
		SimulateDown();
		SimulateRelease(true);
	}

	// A touch reaches an enabled item on an active object whose collider, if it has one, is enabled
	// (the game turns buttons off through their colliders).
	bool CanBeTouched()
	{
		if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
		{
			return false;
		}
		Collider hit = GetComponent<Collider>();
		return hit == null || hit.enabled;
	}
}
