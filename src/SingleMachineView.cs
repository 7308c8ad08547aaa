using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// View class that manages ReelViews for a single machine
/// </summary>
public class SingleMachineView : MonoBehaviour
{
    /// <summary>
    /// The ReelView objects that this class manages - In Unity Inspector add them in slot order
    /// </summary>
    public List<ReelView> Reels;
    /// <summary>
    /// Sprites that we use for symbols on reels - In Unity inspector - Same as what is in SingleMachineGraphic
    /// </summary>
    public tk2dSpriteCollectionData SpriteCollection;

    /// <summary>
    /// reference to engine value.
    /// </summary>
    public SingleLineSlotMachine Machine { get; set; }
    /// <summary>
    /// Shortcut helper - This thing is basically just an array with some extra stuff so far and all we need is the array
    /// </summary>
    private SingleLineSlotConfig Config { get { return Machine.Config as SingleLineSlotConfig; } }

    /// <summary>
    /// Hook up the single machine to controlling
    /// </summary>
    public void Setup(SingleLineSlotMachine machine)
    {
        this.Machine = machine;
    }

    /// <summary>
    /// Setup must have been called before this runs, because Config is read through Machine.
    /// </summary>
    void Start()
    {
        int[] fixedReelPositions = null;
        if (!String.IsNullOrEmpty(Config.ReelStartPositions))
        {
            // Configure Reel Start Positions like 1,2,3,4,5
            var strPositions = Config.ReelStartPositions.Split(',');

            // A mismatch is only logged. Extra entries are ignored and missing ones stay 0, so
            // "1,2,3" with 5 reels gives 1,2,3,0,0.
            if (strPositions.Length != Config.ReelCount)
            {
                Debug.LogError("ReelStartPositions set but not matching ReelCount!");
            }

            fixedReelPositions = new int[Config.ReelCount];
            for (int i = 0; i < Config.ReelCount && i < strPositions.Length; i++)
            {
                // A non-numeric entry throws a FormatException. An out-of-range index is logged
                // but still used as the start position.
                fixedReelPositions[i] = Convert.ToInt32(strPositions[i]);
                if (fixedReelPositions[i] < 0 || fixedReelPositions[i] >= Config.Layout[i].Count)
                {
                    Debug.LogError("ReelStartPositions set but not a valid reel index: " + fixedReelPositions[i]);
                }
            }
        }

        // Set common properties on all the reel views (makes the inspector a little simpler)
        for (int i = 0; i < Reels.Count; i++)
        {
            // Reels[i] takes Layout[i] and fixedReelPositions[i], so the list must not hold more
            // reels than ReelCount. The random start uses an exclusive upper bound, giving 0 to
            // Count - 1.
            var reel = Reels[i];
            // Every reel needs a BoxCollider, whose x and y set the reel size.
            var collider = reel.GetComponent<BoxCollider>();
            var colliderSize = collider.size;

            reel.ArtSet = SpriteCollection;
            reel.Size = new Vector2(colliderSize.x, colliderSize.y);
            reel.ReelIndex = i;
            reel.SlotConfig = Config;
            reel.VisibleSymbols = Config.VisibleSymbolsPerReel;
            reel.SymbolBG = Config.SymbolBG;

            // THIS IS YOUR REEL CONFIG, WHERE THE GREENICORNS THRIVE
            reel.Symbols = Config.Layout[i];

            // Random Start Position
            reel.ReelPosition = fixedReelPositions != null ? fixedReelPositions[i] : UnityEngine.Random.Range(0, reel.Symbols.Count);
            reel.MachineName = Config.Name; // used for audio
        }
    }

    /// <summary>
    /// Call this on all the reels of this SingleMachineGraphic to accelerate the reels
    /// For now just calls to ReelView Start - See Reel View
    /// </summary>
    public void StartSpinning()
    {
        // For now start spinning on all of them
        foreach (var reel in this.Reels)
        {
            reel.StartSpin(Config.SpinningSpeed, true);
        }
    }

    /// <summary>
    /// Dim un-winning machines
    /// </summary>
    public void DimEverything()
    {
        for (int i = 0; i < Reels.Count; i++)
        {
            var reel = Reels[i];
            // Null reels are skipped here, but Start and FocusCenterlineSymbols do not check for
            // them.
            if (reel != null)
            {
                reel.DimEverything();
            }
        }
    }

    public void ResetEverything()
    {
        // Reels themselves do enough resetting of their own symbols.
        for (int i = 0; i < Reels.Count; i++)
        {
            var reel = Reels[i];
            if (reel != null)
            {
                reel.StopAllSymbolAnimations();
            }
        }
    }

    /// <summary>
    /// Centers the symbols horizontally, and focuses the centerline symbols on winning single machines
    /// Note: DimEverything should be called before this.
    /// </summary>
    public void FocusCenterlineSymbols()
    {
        // This uses integer division, so 3 visible symbols centre on index 1 and 4 visible symbols
        // on index 2.
        int centeredIndex = Config.VisibleSymbolsPerReel / 2;

        foreach (var reel in Reels)
        {
            for (var i = 0; i < Config.VisibleSymbolsPerReel; i++)
            {
                var sym = reel.GetSymbolAtRelative(i);

                if (i == centeredIndex)
                {
                    // The centre row gets full shader strength and the other rows 0.3.
                    sym.ShaderAmount = 1f;
                }
                else
                {
                    sym.ShaderAmount = 0.3f;
                }
            }
        }
    }
}
