/*
 * Base for scripted reel animations that play out a spin result with extra suspense. A manager
 * sets Machine, SlotConfig, IsHit, Result and Type after construction. A subclass's BeginHype
 * coroutine then drives the reels and spawns effect prefabs. Every prefab spawned through the
 * Attach helpers is recorded in ActiveVFX, so RemoveVFX or ClearVFX can destroy it when the
 * sequence ends.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public abstract class HypeEffect
{
	/// <summary>
	/// One static generator is shared by every hype instance and subclass.
	/// </summary>
	protected static System.Random Rand = new System.Random();

	protected List<GameObject> ActiveVFX = new List<GameObject>();

	public ISlotMachine Machine { get; set; }

	public SlotConfig SlotConfig { get; set; }

	public bool IsHit { get; set; }

	public SpinResult Result { get; set; }

	public HypeType Type { get; set; }

	public abstract IEnumerator BeginHype(SlotMachineView view);

	protected GameObject GetVFX(string action)
	{
		// Asset names combine config name, lower-cased type and action; config "Gold", type
		// SuperSpin and action "reelland" give VFX_Gold_superspin_reelland.
		string assetName = string.Format("VFX_{0}_{1}_{2}", SlotConfig.Name, Type.ToString().ToLower(), action);
		// Prefers the most recently loaded asset bundle and falls back to Resources only when no
		// loader exists.
		if (SlotLoader.LatestLoader != null)
			return SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(assetName);
		return Resources.Load<GameObject>(assetName);
	}

	protected GameObject AttachVFXToReel(GameObject prefab, ReelView reel)
	{
		// A null prefab is tolerated and yields null, so subclasses can pass effects whose asset
		// was not found.
		if (prefab == null)
			return null;
		GameObject instance = Object.Instantiate<GameObject>(prefab);
		// The effect becomes a sibling of the reel and takes the reel's local position, so it sits
		// over that reel.
		instance.transform.parent = reel.transform.parent;
		instance.transform.localPosition = reel.transform.localPosition;
		ActiveVFX.Add(instance);
		return instance;
	}

	protected GameObject AttachMachineVFX(GameObject prefab, SlotMachineView view)
	{
		if (prefab == null)
			return null;
		GameObject instance = Object.Instantiate<GameObject>(prefab);
		instance.transform.parent = view.Content.transform;
		instance.transform.localPosition = Vector3.zero;
		ActiveVFX.Add(instance);
		return instance;
	}

	protected GameObject AttachVFXToParent(GameObject prefab, Transform parent)
	{
		if (prefab == null)
			return null;
		GameObject instance = Object.Instantiate<GameObject>(prefab);
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		ActiveVFX.Add(instance);
		return instance;
	}

	protected void RemoveVFX(GameObject instance)
	{
		if (instance == null)
			return;
		ActiveVFX.Remove(instance);
		Object.Destroy(instance);
	}

	protected void ClearVFX()
	{
		// Destroys every tracked instance, then empties the list so a second call does nothing.
		foreach (GameObject vfx in ActiveVFX)
			Object.Destroy(vfx);
		ActiveVFX.Clear();
	}
}
