/*
 * Recycles symbol views through one lazily created instance. GetSymbolView reuses a deactivated
 * view from a first-in-first-out queue or instantiates the prefab, and ReleaseSymbolView resets a
 * view, hides it and queues it. FlushAvailable destroys all pooled views. The instance also holds
 * ExpValue and raises ExpValueChanged when ChangeExpValue sets it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Engine;
using Engine.Impl.SlotMachineVariation;

using Assets.SlotMachineLogic;

public class SymbolViewPool {
    private static SymbolViewPool instance;
    Queue<SymbolView> Available;


    public double ExpValue;
    public event Action ExpValueChanged;

    SymbolViewPool() {
        Available = new Queue<SymbolView>();
    }
    
    public static SymbolViewPool Instance {
        get {
            return instance ?? (instance = new SymbolViewPool());
        }
    }

    /// <summary>
    /// The pool is not keyed by prefab, so a reused view may come from a different prefab than the
    /// one passed.
    /// </summary>
    public SymbolView GetSymbolView(SymbolView symbolViewPrefab) {
        if (Available.Count > 0) {
            var view = Available.Dequeue();
            // This case occurs when a previously held symbol view has been destroyed
            if (view == null) {
                // Each destroyed entry is discarded in turn; if none is left, the recursion ends
                // by instantiating.
                return GetSymbolView(symbolViewPrefab);
            }
            view.gameObject.SetActive(true);
            return view;
        } else {
            GameObject viewGameObject = GameObject.Instantiate(symbolViewPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            return viewGameObject != null ? viewGameObject.GetComponent<SymbolView>() : null;
        }
    }

    public void FlushAvailable(){
        
        if(Available != null){
            while (Available.Count > 0)
            {
                SymbolView temp_view = Available.Dequeue();
                if (temp_view != null)
                    GameObject.Destroy(temp_view.gameObject);

                
            }
            Available.Clear();

        }
        
        
    }

    public void ReleaseSymbolView(SymbolView view) {
        // Clearing parent, transform, indices and symbol data makes a reused view start without
        // leftovers from its last placement.
        view.transform.parent = null;
        view.transform.position = Vector3.zero;
        view.transform.rotation = Quaternion.identity;
        view.transform.localPosition = Vector3.zero;
        view.transform.localRotation = Quaternion.identity;
        view.CurrentReelIndex = -1;
        view.CurrentStickyPos = -1;

        view.gameObject.SetActive(false);
        view.SetParts(0, 0, 0);
        view.SetSwappedParts(0, 0, 0);
        view.SwappedSymbol = null;
        view.Symbol = null;
        view.SymbolBGName = null;
        Available.Enqueue(view);
    }

    public void ChangeExpValue(double value) {
        ExpValue = value;
        if (ExpValueChanged != null) {
            ExpValueChanged();
        }
    }
}
