/*
 * Runs one vertical slot reel: a float position over a circular strip of weighted symbols is
 * mapped onto pooled SymbolView objects stacked down the reel's height. Spins, stops, shakes and
 * shifts are HOTween tweens that write the ReelPosition property. Its setter wraps the value, asks
 * EnsureExistanceOfVisibleSymbols to recycle views for the current window, then places every view.
 * A stop does not scroll the strip to the wanted index: CompleteSpinAt records swaps that copy the
 * wanted symbols onto strip indices the reel is about to reach, then tweens onto them, and views
 * pick up those swaps when they are created. Sticky views are kept in a separate list at fixed
 * rows and take precedence over strip views at the same row. Symbols must be assigned before the
 * position is used, because that setter builds the view lists that every other method reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Engine;

/// <summary>
/// The public fields are configured on the component; Symbols and VisibleSymbols are assigned from
/// code before the reel can lay anything out.
/// </summary>
public class ReelView : MonoBehaviour {
    public GameObject SymbolPrefab;
    public bool DebugOutput = false;

    /// <summary>
    /// Used as the speed of speed-based tweens, in strip positions per second, so 20 scrolls twenty
    /// symbols a second; ShakeReel uses a fifth of it.
    /// </summary>
    public float SpinSpeed = 20f;
    /// <summary>
    /// Reel width and height in local units; height divided by VisibleSymbols gives one row's
    /// height, and content extends downward from the origin.
    /// </summary>
    public Vector2 Size;

    /// <summary>
    /// Default landing clip; CompleteSpinAt plays it unless anticipation symbols supplied a hit
    /// sound.
    /// </summary>
    private AudioClip StopSound;

    /// <summary>
    /// Holds only the free-spin tween so ChangeReelSpeeds and CancelSpinAnimation can kill it; the
    /// stop, bounce, shake and shift tweens are not stored here.
    /// </summary>
    private IHOTweenComponent CurrentTween;

    // Use this for initialization
    void Start() {
        
        // If the clip is absent, the as-cast leaves StopSound null.
        StopSound = Resources.Load("Audio/Reel_Stop") as AudioClip;

        // The click handler is detached again in OnDestroy, so the reel raises OnReelTouched only
        // while it exists.
        var item = GetComponent<tk2dUIItem>();
        if(item != null ) {
            item.OnClick += ReelTouched;
        }
        var col = GetComponent<BoxCollider>();
        // Views sit at zero or negative local y, so the collider is centred half a width right and
        // half a height down to cover the reel area.
        col.center = new Vector3( Size.x/2 , Size.y / 2 * -1, -0.1f);
        col.size =  new Vector3(Size.x, Size.y, 0);
    }

    void OnDestroy() {
        ArtSet = null;
        var item = GetComponent<tk2dUIItem>();
        if (item != null) {
            item.OnClick -= ReelTouched;
        }
    }

    /// <summary>
    /// Background sprite names; InitSymbol picks one at random for each view it prepares, and an
    /// empty list gives views no background.
    /// </summary>
    public List<string> SymbolBG;
    public tk2dSpriteCollectionData ArtSet;

    public GameObject StickyEffect;
    public SwapAnimationDoober SwapAnimationDoober;
    
    public bool AvoidEdgeWilds = false;

    public GameObject SyncHiddenPrefab;

    public AnimationCurve ShakeCurve = new AnimationCurve();

    /// <summary>
    /// Prefix for machine-specific Resources audio paths and the machine key passed to
    /// SlotsAudioManager.
    /// </summary>
    public string MachineName;

    /// <summary>
    /// This reel's column, compared against the X ranges of SuperSymbol buffs and the ReelIndex of
    /// SuperStack buffs.
    /// </summary>
    public int ReelIndex;

    /// <summary>
    /// Supplies ModulusAlignedSwaps, the stop-bounce overrides, FullStopOnSpinClick and
    /// MechanicWeights.
    /// </summary>
    public SlotConfig SlotConfig;

    /// <summary>
    /// Copied onto each view in InitSymbol.
    /// </summary>
    public bool DisableClipping;

    /// <summary>
    /// Chooses between the single curve-shaped tween and the linear out-and-back pair in ShakeReel.
    /// </summary>
    public bool UseShakeCurve;

    /// <summary>
    /// The reel strip; an integer ReelPosition names the strip index shown in the top row.
    /// </summary>
    private List<WeightedSymbol> symbols;
    /// <summary>
    /// Views currently in existence for the strip, each tagged with the strip index it shows;
    /// EnsureExistanceOfVisibleSymbols adds a view only for an index that has none.
    /// </summary>
    private List<SymbolView> symbolViews;

    /// <summary>
    /// After the setter runs it lies in [0, symbols.Count); the fractional part is how far the
    /// strip has scrolled past its top index.
    /// </summary>
    private float reelPosition;
    public float ReelPosition {
        get {
            return reelPosition;
        }
        set {
            if(DebugOutput)
                Debug.Log(value + " Frame Time: " + Time.frameCount);
            // C# float remainder keeps the sign of the dividend, so -0.5 % 20 is -0.5 and the loop
            // turns it into 19.5; its magnitude is already below Count, so the loop runs at most
            // once.
            value = value % symbols.Count;
            while (value < 0) {
                value += symbols.Count;
            }
            reelPosition = value;
            if (DebugOutput) {
                Debug.Log(reelPosition);
                Debug.Log("---");
            }

            var topSymbol = Convert.ToInt32(Math.Floor(value));
            var bottomSymbol = topSymbol - 1;
            if (bottomSymbol < 0) {
                bottomSymbol += symbols.Count;
            }
            float topSymbolY = value - topSymbol;
            
            // Views must exist for the new window before the positioning loop, otherwise rows that
            // just scrolled in would stay empty.
            EnsureExistanceOfVisibleSymbols();

            // Relative position is the view's row offset from the top; views that sit across the
            // wrap point get Count added or subtracted so they stay next to the window.
            foreach (SymbolView view in symbolViews) {
                float relativePosition = view.CurrentReelIndex - reelPosition;
                // Example with Count 20 and 3 visible rows at position 0.5: the view for index 19
                // gives 18.5, which is above 4.5, so it becomes -1.5, the spare row above the top.
                if (view.CurrentReelIndex > reelPosition + VisibleSymbols + 1) {
                    relativePosition -= symbols.Count;
                }
                // Example at position 19.5: the view for index 0 gives -19.5, which is below 17.5,
                // so it becomes 0.5, half a row below the top.
                if (view.CurrentReelIndex < reelPosition - 2) {
                    relativePosition += symbols.Count;
                }
                // One row is Size.y / VisibleSymbols high and offsets grow downward; with a height
                // of 300 and 3 rows, an offset of 1.5 puts the view at y = -150.
                var y = (-Size.y / VisibleSymbols) * relativePosition;
                view.transform.localPosition = new Vector3(0, y, -0.01f);
                // Lets the view recompute its clipping for its new place on the reel.
                view.CalculateClipping();
            }
        }
    }
    
    /// <summary>
    /// Keeps exactly the strip indices from one above floor(position) to VisibleSymbols below it:
    /// one spare row above and one below the rows that can be visible. Example with 3 rows at 5.3:
    /// indices 4 to 8. Views outside that set go back to the pool, and missing ones are taken from
    /// it and set up with their swaps.
    /// </summary>
    public void EnsureExistanceOfVisibleSymbols() {
        var topSymbol = Convert.ToInt32(Math.Floor(reelPosition)) -1 ;
        // reelPosition is never negative after the setter, so floor minus one is at least -1 and a
        // single add of Count wraps it.
        if (topSymbol < 0) {
            topSymbol += symbols.Count;
        }
        string str = "Pos:"+reelPosition+" Expected symbols: ";
        List<int> expectedSymbols = new List<int>();
        // The window is VisibleSymbols + 2 indices wrapped by Count; on a strip shorter than that,
        // indices repeat, but the Find check still creates only one view per index.
        for (int i = topSymbol; i < topSymbol + VisibleSymbols +2; i++) {
            expectedSymbols.Add(i %symbols.Count);
            str += i % symbols.Count+",";
        }

        if (DebugOutput) {
            Debug.Log(str);
        }
        //Find any neccesary remvoals
        List<SymbolView> removals = new List<SymbolView>();

        // Removals are gathered first because removing from symbolViews while iterating it would
        // make the enumerator throw.
        foreach (SymbolView view in symbolViews) {
            if (!expectedSymbols.Contains(view.CurrentReelIndex)) {
                removals.Add(view);
            }
        }

        foreach (SymbolView view in removals) {
            if (DebugOutput) {
                Debug.Log("Releasing: " + view.CurrentReelIndex);
            }
            SymbolViewPool.Instance.ReleaseSymbolView(view);
            symbolViews.Remove(view);
        }

        //Fill in any vacancies
        foreach (int index in expectedSymbols) {
            // An index that already has a view is left as it is, so any swap applied to it earlier
            // stays.
            if (symbolViews.Find(s => s.CurrentReelIndex == index) != null) {
            } else {
                var view = SymbolViewPool.Instance.GetSymbolView(SymbolPrefab.GetComponent<SymbolView>());

                view.ArtSet = ArtSet;
                view.CurrentReelIndex = index;
                // Multi-cell strip entries carry their piece number and piece count, so each view
                // shows its own slice.
                view.SetParts(symbols[index].SubPiecePosition, symbols[index].TotalPieces, 0);
                view.Symbol = HideSymbolIfNecessary(Symbols[index].Symbol, index);

                // Ordinary swaps are looked up by target index and sticky swaps by source index,
                // which holds a strip index taken from a view's CurrentReelIndex; with duplicates,
                // Find returns the earliest entry.
                var swap = Swaps.Find((SwappedIndex s) => s.Target == index);
                var stickySwap = StickySwaps.Find((StickySwappedIndex s) => s.Source == index);

                // Parenting, sizing and the spinning flag are set before the swap overlay is
                // applied.
                InitSymbol(view);

                // A sticky swap wins over an ordinary swap, and in either swap branch the resource
                // icon is set only from an ordinary swap's source.
                if (stickySwap != null) {
                    view.SwappedSymbol = stickySwap.SwappedSymbol;
                } else if (swap != null) {
                    // A negative Source marks an override swap made by the Symbol overload of
                    // SwapSymbol; its parts come from the stored overrides, and
                    // HideSymbolIfNecessary returns the symbol unchanged for -1.
                    if (swap.Source < 0) { //Swap based on overrides
                        view.SetSwappedParts(swap.SubPartOverride, swap.TotalPartsOverride, swap.DimensionPartsOverride);
                        view.SwappedSymbol = HideSymbolIfNecessary(swap.SymbolOverride, swap.Source);
                    } else { //Standard swap
 	                    view.SetSwappedParts(symbols[swap.Source].SubPiecePosition, symbols[swap.Source].TotalPieces, 0);
                        view.SwappedSymbol = HideSymbolIfNecessary(symbols[swap.Source].Symbol, swap.Source);

                        // The resource list runs parallel to the strip, so an icon is attached
                        // only when the list reaches the source index.
                        if (ResourceGrantSymbols != null && ResourceGrantSymbols.Count > swap.Source) {
                            view.ResourceGrantIcon = ResourceGrantSymbols[swap.Source];
                        }
                    }
                } else if (ResourceGrantSymbols != null && ResourceGrantSymbols.Count > index) {
                    view.ResourceGrantIcon = ResourceGrantSymbols[index];
                }

                symbolViews.Add(view);

                if (DebugOutput) {
                    Debug.Log("Adding: " + view.CurrentReelIndex);
                }
            }
        }
    }

    /// <summary>
    /// Chooses what to display for a strip symbol. A pos of -1 returns it as it is. HiddenWild
    /// shows a random Standard symbol other than Exp, Freespin or BonusRound. SuperStack shows the
    /// stacked symbol of this reel's active buff, or else a random entry of the first
    /// MechanicWeights list. Because the choice is random, the same index can look different each
    /// time its view is recreated.
    /// </summary>
    private Symbol HideSymbolIfNecessary(Symbol symbol, int pos) {
        // Special case for hidden wilds: actually just show something else
        if (pos == -1) { // this means it's not reel-based, so we don't want to change this thing
            return symbol;
        }
        
        switch (symbol.Type) {
        case "HiddenWild" :
            // Get any symbol that isnt a wild/bonus
            var choices = symbols.FindAll(s => s.Symbol.Type == "Standard" && 
                                          s.Symbol.Name != "Exp" && 
                                          s.Symbol.Name != "Freespin" && 
                                          s.Symbol.Name != "BonusRound");
            // The int overload of Random.Range excludes its upper bound, so any of the filtered
            // entries can be picked; the strip needs at least one such entry for this index to
            // exist.
            return choices [UnityEngine.Random.Range(0, choices.Count)].Symbol;
        case "SuperStack" :
            SuperStackVisualBuff buff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(x => (x is SuperStackVisualBuff) && (x as SuperStackVisualBuff).ReelIndex == ReelIndex) as SuperStackVisualBuff;
            if (buff != null) {
                return buff.StackedSymbol;
            }
            // Picks an entry by list position only, with equal chance per entry whatever its
            // weight.
            return SlotConfig.MechanicWeights[0] [UnityEngine.Random.Range(0, SlotConfig.MechanicWeights[0].Count)].Symbol;
        default:
            return symbol;
        }
    }

    /// <summary>
    /// Prepares a pooled view for this reel: it is parented under the reel with no rotation, gets a
    /// random background, is sized to one row, and is marked spinning unless the reel has
    /// completed.
    /// </summary>
    public void InitSymbol(SymbolView view) {
        view.transform.parent = this.transform;
        view.transform.localRotation = Quaternion.identity;

        if(SymbolBG.Count > 0) {
            int random = UnityEngine.Random.Range(0, SymbolBG.Count);
            view.SymbolBGName = SymbolBG[random];
        } else {
            view.SymbolBGName = null;
        }

        view.ReelSize = Size;
        // Example: Size (200, 300) with 3 visible rows gives views 200 by 100.
        view.Size = new Vector3(Size.x, Size.y / VisibleSymbols, 0);

        view.Spinning = !Completed;
        view.DisableClipping = DisableClipping;
    }

    /// <summary>
    /// Starts a downward spin by default; downward lowers ReelPosition so lower strip indices
    /// scroll into view. The speed argument is not read here; SpinSpeed sets the pace of both legs.
    /// </summary>
    public void StartSpin(float speed, bool downward = true) {
        CurrentlySpinningDownward = downward;
        Completed = false;
        var seq = new Sequence();
        int direction = downward ? -1 : 1;
        // First leg: one screen of travel, VisibleSymbols positions in the spin direction; with
        // downward travel the tween speed is +SpinSpeed.
        seq.Append(HOTween.To(this, SpinSpeed * -direction, new TweenParms()
            .Prop("ReelPosition", direction * VisibleSymbols, true)
            .SpeedBased()
            .Ease(EaseType.Linear)
            ));
        // Sticky overrides are dropped only after one screen has passed, so views created before
        // then still pick them up.
        seq.AppendCallback(() => {
            StickySwaps.Clear();
        });
        // Second leg: a relative move of ten million positions looping forever, which keeps the
        // reel turning until the tween is killed; the setter keeps the position wrapped.
        seq.Append(HOTween.To(this, SpinSpeed * -direction, new TweenParms()
            .Prop("ReelPosition", direction * 10000000, true)
            .SpeedBased()
            .Loops(-1)
            .Ease(EaseType.Linear)
            ));
			
		seq.Play();
        // Storing the sequence lets ChangeReelSpeeds and CancelSpinAnimation kill it.
        CurrentTween = seq;
        foreach (SymbolView view in symbolViews) {
            view.Spinning = !Completed;
        }
    }

    /// <summary>
    /// Set by StartSpin and read by ChangeReelSpeeds and CompleteSpinAt to choose direction and
    /// signs.
    /// </summary>
    private bool CurrentlySpinningDownward;
    /// <summary>
    /// Does nothing unless a spin is running. It kills the whole current sequence, including a
    /// pending StickySwaps clear, and replaces it with one endless relative tween at the new speed.
    /// </summary>
    public void ChangeReelSpeeds(float speed) {
        if ( Completed ) {
            return;
        }
        SpinSpeed = speed;
        if (CurrentTween != null) {
            CurrentTween.Kill();
        }
        CurrentTween = HOTween.To(this, speed, new TweenParms()
            .Prop("ReelPosition", CurrentlySpinningDownward ? -10000d : 10000d, true)
            .SpeedBased()
            .Loops(-1)
            .Ease(EaseType.Linear)
            );
    }
    /// <summary>
    /// Overlay list of strip target index to either a source strip index or an override symbol;
    /// applied at once to an existing view, or later when EnsureExistanceOfVisibleSymbols creates
    /// the target's view.
    /// </summary>
    private List<SwappedIndex> Swaps = new List<SwappedIndex>();

    /// <summary>
    /// True while idle and from the start of a stop onward; false only between StartSpin and
    /// CancelSpinAnimation.
    /// </summary>
    private bool Completed = true;

    /// <summary>
    /// Leaves each live view to handle its own marked swap and forgets every recorded swap, so
    /// views created afterwards show plain strip symbols.
    /// </summary>
    public void ClearSwappedSymbols() {
        foreach (SymbolView view in symbolViews) {
            view.MarkSwappedSymbolForClear();
        }
        Swaps.Clear();
    }
    /// <summary>
    /// Overrides keyed by source strip index that survive view recycling; they are emptied once the
    /// first leg of the next spin finishes, or by WipeStickySymbols.
    /// </summary>
    private List<StickySwappedIndex> StickySwaps = new List<StickySwappedIndex>();
    /// <summary>
    /// Keeps swaps whose target is among the VisibleSymbols indices starting at the rounded
    /// position, and resets and forgets all others. Example with Count 20 and 3 rows at 7.6: it
    /// keeps targets 8, 9 and 10.
    /// </summary>
    public void ClearNonVisibleSwappedSymbols() {
        var topSymbol = Convert.ToInt32(Math.Round(reelPosition));
        List<int> expectedSymbols = new List<int>();
        for (int i = 0; i < VisibleSymbols; i++) {
            expectedSymbols.Add((topSymbol + i) % symbols.Count);
        }

        // Collected separately because Swaps cannot be modified while it is being enumerated.
        var remove = new List<SwappedIndex>();

        foreach (SwappedIndex swap in Swaps) {
            if(expectedSymbols.Contains(swap.Target)){
                continue;
            }
            var view = symbolViews.Find(x=> x.CurrentReelIndex == swap.Target);
            if(view != null){
                view.SetSwappedParts(0, 0, 0);
                view.SwappedSymbol = null;
            }
            remove.Add(swap);
        }
        foreach (SwappedIndex swap in remove) {
            Swaps.Remove(swap);
        }
    }

    /// <summary>
    /// Both indices are wrapped through PosAt, so with Count 20, a source of -3 means 17 and a
    /// target of 23 means 3. An existing target view gets the overlay now; otherwise it is applied
    /// when the view is created. With duplicate targets the live view shows the newest swap, but a
    /// recreated view shows the oldest, because Find returns the first.
    /// </summary>
    public void SwapSymbol(int source, int swapTarget) {
        source = PosAt (source);
        swapTarget = PosAt(swapTarget);
        var swap = new SwappedIndex { Source = source, Target = swapTarget };
        Swaps.Add(swap);

        var view = symbolViews.Find(s => s.CurrentReelIndex == swapTarget);
        if (view != null) {
            view.SetSwappedParts(symbols[source].SubPiecePosition, symbols[source].TotalPieces, 0);
            view.SwappedSymbol = HideSymbolIfNecessary(symbols[source].Symbol, source);
            
            if (ResourceGrantSymbols != null && ResourceGrantSymbols.Count > swap.Source) {
                view.ResourceGrantIcon = ResourceGrantSymbols[swap.Source];
            }
        }
    }

    // This allows us to swap symbols outside of the scope of the source symbols array
    // This way we can fake out the reel to show a symbol bigger than a 1x1 size
    public void SwapSymbol(Symbol replace, int swapTarget, int subPartOverride = 0, int totalPartsOverride = 0, int dimensionPartsOverride = 0) {
        // % leaves a result smaller in magnitude than Count, so one further add covers any
        // negative result; with Count 20, -3 becomes 17.
        swapTarget = (swapTarget + symbols.Count) % symbols.Count;
        if(swapTarget < 0) {
            swapTarget += symbols.Count;
        }

        // Source -1 tells EnsureExistanceOfVisibleSymbols to use the stored override symbol and
        // parts instead of a strip entry.
        var swap = new SwappedIndex { 
            Source = -1, 
            Target = swapTarget,

            SymbolOverride = replace,
            SubPartOverride = subPartOverride,
            TotalPartsOverride = totalPartsOverride,
            DimensionPartsOverride = dimensionPartsOverride
        };

        Swaps.Add(swap);
        
        var view = symbolViews.Find(s => s.CurrentReelIndex == swapTarget);
        if (view != null) {
            view.SetSwappedParts(subPartOverride, totalPartsOverride, dimensionPartsOverride);
            view.SwappedSymbol = HideSymbolIfNecessary(replace, -1);
        }
    }

    /// <summary>
    /// Only live views are changed, and symbols are compared with ==; Swaps is left as it is, so a
    /// view recreated later shows the swap data again.
    /// </summary>
    public void ReplaceSymbols(Symbol existing, Symbol toReplace) {
        foreach (SymbolView view in symbolViews) {
            if (view.SwappedSymbol == existing) {
                view.SwappedSymbol = toReplace;
                view.Symbol = toReplace;
            }
        }
    }

    /// <summary>
    /// Setting the strip creates new empty lists for the views and sticky views, builds views for
    /// the window, then sets ReelPosition to 0 so the views are placed; the lists must exist before
    /// EnsureExistanceOfVisibleSymbols runs.
    /// </summary>
    public List<WeightedSymbol> Symbols {
        get {
            return symbols;
        }
        set {
            symbols = value;
            symbolViews = new List<SymbolView>();
            stickySymbolViews = new List<SymbolView>();
            EnsureExistanceOfVisibleSymbols();
            ReelPosition = 0;
        }
    }

    /// <summary>
    /// Icons indexed like the strip; null means no icons are attached.
    /// </summary>
    public List<Resource> ResourceGrantSymbols { get; set; }
    public void ClearResourceGrantSymbols() {
        ResourceGrantSymbols = null;

        foreach (SymbolView view in symbolViews) {
            if (view.ResourceGrantIcon != null) {
                view.ResourceGrantIcon = null;
            }
        }
    }

    /// <summary>
    /// Returns the strip symbol at pos unless an active SuperSymbol buff that is not a teased miss
    /// covers this reel's column and the row pos - target. A buff covers columns X to X+Size-1 and
    /// rows Y to Y+Size-1. Example: X 1, Y 0, Size 2 covers reels 1 and 2 in rows 0 and 1.
    /// </summary>
    public Symbol SymbolAtPos(int pos, int target) {
        // are we stuck in a teaser?
        SuperSymbolVisualBuff tease = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(x => {
            if ( !(x is SuperSymbolVisualBuff) ) {
                return false;
            }
            SuperSymbolVisualBuff buff = x as SuperSymbolVisualBuff;
            return !buff.IsTeasedMiss && buff.X <= ReelIndex && buff.X + buff.Size > ReelIndex
                && buff.Y <= (pos - target) && buff.Y + buff.Size > (pos - target);
        } ) as SuperSymbolVisualBuff;

        if (tease != null) {
            return tease.SuperSymbol;
        }

        return symbols[PosAt(pos)].Symbol;
    }

    /// <summary>
    /// Lays copies of every SuperSymbol buff covering this column, including teased misses, onto
    /// the strip starting two screens below the rounded position, a range a downward spin reaches
    /// next, so the big symbol appears to pass by.
    /// </summary>
    public void UpdateTeaseSwapSymbols() {
        var swaps = UserManager.Instance.User.BuffManager.ActiveBuffs.FindAll(x => {
            if ( !(x is SuperSymbolVisualBuff) ) {
                return false;
            }
            SuperSymbolVisualBuff buff = x as SuperSymbolVisualBuff;
            return buff.X <= ReelIndex && buff.X + buff.Size > ReelIndex;
        });

        foreach (var buff in swaps) {
            SuperSymbolVisualBuff swap = buff as SuperSymbolVisualBuff;
            if (swap != null) {
                int starting = (int)Math.Round(reelPosition) - VisibleSymbols * 2;
                foreach (var off in swap.TeaseOffsets) {
                    for (int i = 0; i < swap.Size; i++) {
                        // Pieces are numbered from 1, column by column: Size 3 with this reel one
                        // column right of X gives pieces 4, 5 and 6 of 9. Targets past the strip
                        // end or below zero are wrapped by the overload.
                        SwapSymbol(swap.SuperSymbol, starting + i, ((ReelIndex - swap.X) * swap.Size) + i + 1, swap.Size * swap.Size, swap.Size);
                    }
                    // Each next copy is placed Size + offset positions further back and wrapped;
                    // from 10 with Size 3 and offset 2 it moves to 5.
                    starting -= swap.Size + off;
                    starting = (starting + symbols.Count) % symbols.Count;
                }
            }
        }
    }

    public void ShowSpinningSymbols(bool value) {
        // The flag is static, so it changes the setting for every SymbolView, not just this
        // reel's.
        SymbolView.AllowSpinningArt = value;
        foreach (SymbolView view in symbolViews) {
            if (view.Spinning && !value) {
                view.Spinning = view.Spinning;
            }
        }
    }
	
	/// <summary>
	/// Stops the free spin and marks the reel completed; repeat calls return at once. Tweens
	/// started elsewhere, such as the stop and bounce tweens, are not affected.
	/// </summary>
	public void CancelSpinAnimation() {
        if (Completed) {
            return;
        } 
        Completed = true;
		if(CurrentTween != null){
			CurrentTween.Pause();
            CurrentTween.Kill();
		}
        CurrentTween = null;
	}

    private GameObject MeltingAnimationInstance;
    private GameObject RespinLandingAnimationInstance;


    /// <summary>
    /// Lands the reel so strip index position is in the top row. It copies the needed symbols onto
    /// indices ahead of the current place, widening the copied block to whole connected symbols,
    /// then tweens onto them and bounces. It returns the landing offset so callers can align other
    /// reels. syncData makes later reels that share it reuse the first reel's search results.
    /// </summary>
    public int CompleteSpinAt(int position, bool immediate, List<int> anticipationSymbols = null, SyncReelStopData syncData = null, 
                              bool userStopped = false, AnticipationResults anticipationResults = null, bool respinStop = false,
                              AnimationCurve respinStopCurve = null, float respinStopDuration = 1.0f, 
                              GameObject respinLandingAnimation = null, AudioClip respinLandingAudio = null, int minLandingZone = 0) {
		// Because Completed becomes true here, views created during the stop tween are prepared as
		// not spinning.
		CancelSpinAnimation();

        float stopSpot;
        int sign;
        if (CurrentlySpinningDownward) {
            // One screen past the current whole position in the direction of travel; downward from
            // 12.4 with 3 rows gives 9.
            stopSpot = (float)Math.Floor(reelPosition) - VisibleSymbols;
            sign = 1;
        } else {
            stopSpot = (float)Math.Floor(reelPosition) + VisibleSymbols;
            sign = -1;
        }

        AudioClip sound = StopSound;

        // Swaps from an earlier stop are dropped before this stop's swaps are recorded.
        ClearSwappedSymbols();

        // Figure out how many extra symbols to swap at the beginning
        // Case where it is 0, but the first one is connected with one directly above it
        bool upwardFoundBlank = false;
        int swapZoneUpwardSearch = 0;
        // When the top landing row is part of a connected symbol, the block grows upward by one
        // for each connected row directly above it, until it meets an entry that is not connected;
        // the loop ends only on such an entry.
        if (SymbolAtPos(position, position).ConnectedSymbol) {
            while(!upwardFoundBlank) {
                if (SymbolAtPos(position - swapZoneUpwardSearch - 1, position).ConnectedSymbol) {
                    swapZoneUpwardSearch++;
                } else {
                    upwardFoundBlank = true;
                }
            }
        }

        // Same for the downward case
        bool downwardFoundBlank = false;
        int swapZoneDownwardSearch = 0;
        // Same widening below the bottom landing row.
        if (SymbolAtPos(position + VisibleSymbols - 1, position).ConnectedSymbol) {
            while(!downwardFoundBlank) {
                if (SymbolAtPos(position + VisibleSymbols + swapZoneDownwardSearch, position).ConnectedSymbol) {
                    swapZoneDownwardSearch++;
                } else {
                    downwardFoundBlank = true;
                }
            }
        }

        // Moving upward, the rows leading the motion are the ones below, so the two counts change
        // roles.
        if (!CurrentlySpinningDownward) { // Flip if we're moving the other way
            var temp = swapZoneDownwardSearch;
            swapZoneDownwardSearch = swapZoneUpwardSearch;
            swapZoneUpwardSearch = temp;
        }

        // Example: 1 extra above, 1 below and 3 visible rows give a 5-row block to copy.
        int totalSwappedSymbols = swapZoneDownwardSearch + swapZoneUpwardSearch + VisibleSymbols;

        // Keep searching out until we find a blank spot to swap in
        bool landBlank = false;
        int landingZoneOffset = 0;
        int counter = 0;
        // Moves the landing spot one position at a time while either end of the copy zone would
        // cut between two connected entries on the strip; after five tries it gives up and uses
        // offset 0.
        while (!landBlank) {
            counter++;
            if (counter > 5) {
                Debug.LogError("BAILING DUE TO SEARCHING TOO FAR");
                landingZoneOffset = 0;
                break;
            }
            if (SymbolAtPos(Convert.ToInt32(Math.Floor(reelPosition) - (landingZoneOffset * sign)), position).ConnectedSymbol &&
                SymbolAtPos(Convert.ToInt32(Math.Floor(reelPosition) - (landingZoneOffset * sign) - 1), position).ConnectedSymbol) { 
                    landingZoneOffset++;
                    continue;
            }

            if (SymbolAtPos(Convert.ToInt32(Math.Floor(reelPosition) - ((totalSwappedSymbols + landingZoneOffset) * sign)), position).ConnectedSymbol &&
                SymbolAtPos(Convert.ToInt32(Math.Floor(reelPosition) - ((totalSwappedSymbols + landingZoneOffset) * sign) - 1), position).ConnectedSymbol) { 
                    landingZoneOffset++;
                    continue;
            }

            landBlank = true;
        }

        // The first reel to use this sync object records its search results, and later reels
        // overwrite their own with them so the reels land alike.
        if (syncData != null) {
            if (!syncData.DataIsSet) {
                syncData.UpwardsSearch = swapZoneUpwardSearch;
                syncData.DownwardSearch = swapZoneDownwardSearch;
                syncData.LandingZoneOffset = landingZoneOffset;
                syncData.DataIsSet = true;
            } else {
                swapZoneUpwardSearch = syncData.UpwardsSearch;
                swapZoneDownwardSearch = syncData.DownwardSearch;
                landingZoneOffset = syncData.LandingZoneOffset;
            }
        }

        // Recomputed because the sync data may have replaced the search counts.
        totalSwappedSymbols = swapZoneDownwardSearch + swapZoneUpwardSearch + VisibleSymbols;
        // With ModulusAlignedSwaps of 2 or more, the copied block's source start and landing start
        // must share a remainder modulo that value. Example with value 2: source 7 and landing 10
        // give 1 and 0, so the offset grows by one, which moves the landing start one position.
        if(SlotConfig.ModulusAlignedSwaps >= 2) {
            var stopIndex = 0;
            var currentIndex = 0;
            
            if (!CurrentlySpinningDownward) {
                stopIndex = position - swapZoneDownwardSearch + swapZoneUpwardSearch;
                currentIndex = (int)reelPosition - swapZoneDownwardSearch + landingZoneOffset + totalSwappedSymbols;
            } else {
                stopIndex = position - (swapZoneUpwardSearch) * sign;
                currentIndex = (int)reelPosition - (landingZoneOffset + totalSwappedSymbols) * sign;
            }
            
            // Both indices are made non-negative so % yields comparable remainders.
            while(currentIndex < 0) {
                currentIndex += Symbols.Count;
            }
            while(stopIndex < 0) {
                stopIndex += Symbols.Count;
            }
            
            if ((stopIndex) % SlotConfig.ModulusAlignedSwaps != (currentIndex) % SlotConfig.ModulusAlignedSwaps) {
                landingZoneOffset++;
            }

            // Adds one whole modulus step, which keeps the alignment just reached.
            if (SlotConfig.ModulusAlignedSwaps > 1 && landingZoneOffset < minLandingZone) {
                landingZoneOffset += SlotConfig.ModulusAlignedSwaps;
            }

            bool isFinalized = false;
            int finalSearchNum = 0;
            // The visibility modulus check didn't account for wilds spreading vertically after landing
            while (!isFinalized) {
                if (!CurrentlySpinningDownward) {
                    stopIndex = position - swapZoneDownwardSearch + swapZoneUpwardSearch;
                    currentIndex = (int)reelPosition - swapZoneDownwardSearch + landingZoneOffset + totalSwappedSymbols;
                } else {
                    stopIndex = position - (swapZoneUpwardSearch) * sign;
                    currentIndex = (int)reelPosition - (landingZoneOffset + totalSwappedSymbols) * sign;
                }

                // Checks two rows on each side of the visible landing rows: where the source strip
                // has Blank but the strip at the landing spot does not, the offset moves by a
                // modulus step and the check restarts, for at most eleven passes.
                int startKeepTabsIndex = -2; // Arbitrary number to determine how many visible slots outside the visible area should we check for wilds
                int endKeepTabsIndex = VisibleSymbols+2;
                isFinalized = true;
                for (int i = startKeepTabsIndex; i < endKeepTabsIndex; i++) {
                    if (i >= 0 && i < VisibleSymbols) {
                        continue; // dont need to check visible symbols
                    }
                    var index = stopIndex + i;
                    if (index < 0) {
                        index += symbols.Count;
                    } else if (index >= symbols.Count) {
                        index -= symbols.Count;
                    }
                    if (symbols [index].Symbol.Name == "Blank") {
                        var landingIndex = currentIndex + i;
                        if (landingIndex < 0) {
                            landingIndex += symbols.Count;
                        } else if (landingIndex >= symbols.Count) {
                            landingIndex -= symbols.Count;
                        }
                        if (symbols [landingIndex].Symbol.Name != "Blank") {
                            landingZoneOffset += SlotConfig.ModulusAlignedSwaps;
                            isFinalized = false;
                            break;
                        }
                    }
                }
                finalSearchNum++;
                if (finalSearchNum > 10) {
                    Debug.LogError("BAILING DUE TO SEARCHING TOO FAR FOR MODULUS SWAPS");
                    break;
                }
            }
        }

        bool soundFound = false;
        // Writes one swap for each row of the block; row i sits at i - swapZoneUpwardSearch
        // relative to the top landing row, so a covering SuperSymbol buff can put its own piece
        // there instead of the strip symbol.
        for (int i = 0; i < totalSwappedSymbols; i++) {
            SuperSymbolVisualBuff tease = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(x => {
                if ( !(x is SuperSymbolVisualBuff) ) {
                    return false;
                }
                SuperSymbolVisualBuff buff = x as SuperSymbolVisualBuff;
                return !buff.IsTeasedMiss && buff.X <= ReelIndex && buff.X + buff.Size > ReelIndex
                    && buff.Y <= (i - swapZoneUpwardSearch) && buff.Y + buff.Size > (i - swapZoneUpwardSearch);
            } ) as SuperSymbolVisualBuff;

            if (tease != null) {
                SwapSymbol(tease.SuperSymbol, PosAt((Convert.ToInt32(Math.Floor(ReelPosition)) - landingZoneOffset - totalSwappedSymbols + i)), 
                           ((ReelIndex - tease.X) * (tease.Size)) + 
                           ((i - swapZoneUpwardSearch) - tease.Y) + 1,
                           tease.Size * tease.Size, tease.Size);
            } else {
                if (!CurrentlySpinningDownward) {
                    SwapSymbol(position - swapZoneDownwardSearch + swapZoneUpwardSearch + i, (int)reelPosition - swapZoneDownwardSearch + landingZoneOffset + totalSwappedSymbols + i);
                } else {
                    // Example moving downward with reelPosition 50.7, position 12, 1 extra row
                    // above, 1 below, 3 visible rows and offset 0: sources 11 to 15 are copied
                    // onto 45 to 49.
                    SwapSymbol(position - (swapZoneUpwardSearch) * sign + i, (int)reelPosition - (landingZoneOffset + totalSwappedSymbols) * sign + i);
                }
            }
            //Finding out if any on-stop animations and sounds need to be played
            if (i < swapZoneUpwardSearch || i >= VisibleSymbols + swapZoneUpwardSearch || soundFound) {
                continue;
            }
            string soundAsset = string.Empty;
            // Reads the plain strip entry, ignoring swaps and teases.
            Symbol landedSymbol = symbols [PosAt((position - swapZoneUpwardSearch * sign + i))].Symbol;

            string antSound=null;

            if (anticipationResults != null) {
                antSound = anticipationResults.HitSound;
            }
            
            // Priority: the SuperStack buff's stacked symbol sound, then the anticipation hit
            // sound, then the landed symbol's own hit sound.
            if (landedSymbol.Name == "SuperStack") {
                SuperStackVisualBuff buff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(x => (x is SuperStackVisualBuff) && (x as SuperStackVisualBuff).ReelIndex == ReelIndex) as SuperStackVisualBuff;
                if(buff != null) {
                    soundAsset = buff.StackedSymbol.HitSound;
                }
            } else if (antSound != null) {
                soundAsset = antSound;
            }else {
                soundAsset = symbols [PosAt((position - swapZoneUpwardSearch * sign + i))].Symbol.HitSound;
            }
            
            if (string.IsNullOrEmpty(soundAsset)) {
                continue;
            }
            
            // Looks in the latest loader's bundle first, then the machine's Resources audio
            // folder, then the shared one.
            if(SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle.Contains(soundAsset)) {
                sound = SlotLoader.LatestLoader.Bundle.LoadAsset(soundAsset) as AudioClip;
            } else {
                sound = Resources.Load(MachineName + "Audio/" + soundAsset) as AudioClip ?? 
                Resources.Load("Audio/" + soundAsset) as AudioClip;
            }
            
            if (sound != null) {
                soundFound = true;
            }
        }

        // Continuing the example: finalIndex is 1 + 0, so the reel stops at 47 - 1 = 46, which
        // holds the copy of source 12 in the top row.
        var finalIndex = swapZoneDownwardSearch + landingZoneOffset;

        // The tween is relative, so adding stopSpot - ReelPosition - finalIndex * sign to the
        // current value ends exactly on stopSpot - finalIndex * sign.
        HOTween.To(this, SpinSpeed * sign, new TweenParms()
                   .Prop("ReelPosition", stopSpot - ReelPosition - (finalIndex * sign), true)
                   .SpeedBased()
                   .OnComplete(() => {
            // No landing sound while sticky views are on the reel; the symbol hit sound is used
            // only when anticipation symbols were supplied.
            if ( stickySymbolViews.Count == 0 ) {
                SlotsAudioManager.Instance.Play(anticipationSymbols != null && anticipationSymbols.Count > 0 ? sound : StopSound, 0.5f);
            }
            if ( anticipationSymbols != null) {
                DisplayAnticipatingSymbols(position, anticipationSymbols);
            }
            // A user-stopped reel on a config with FullStopOnSpinClick finishes without any
            // bounce.
            if (userStopped && SlotConfig.FullStopOnSpinClick) {
                SpinComplete();
            } else if (respinStop && respinStopCurve != null) {
                // In the respin branch only the distance is used: a relative move of half a row
                // over respinStopDuration, shaped by the supplied curve, then OnSpinCompleted.
                float RespinBounceDistance = 0.5f;
                float RespinBounceDownTime = 0.25f;
                float RespinBounceUpTime = 0.25f;
                if (respinLandingAnimation != null) {
                    RespinLandingAnimationInstance = Instantiate(respinLandingAnimation) as GameObject;
                    RespinLandingAnimationInstance.transform.parent = this.transform;
                    RespinLandingAnimationInstance.transform.localPosition = Vector3.zero;
                }
                if (respinLandingAudio != null) {
                    SlotsAudioManager.Instance.Play(respinLandingAudio);
                }
                HOTween.To(this, respinStopDuration, new TweenParms()
                           .Prop("ReelPosition", RespinBounceDistance, true)
                           .Ease(respinStopCurve)
                           .OnComplete(() => {
                    SpinComplete();
                }));
            } else {
                // Defaults of half a row and 0.2 seconds each way apply wherever the config value
                // is 0.
                float stopBounceDistance = .5f;
                float stopBounceDownTime = .2f;
                float stopBounceUpTime = .2f;
                if (SlotConfig.StopBounceDistance != 0) {
                    stopBounceDistance = SlotConfig.StopBounceDistance;
                }
                if (SlotConfig.StopBounceDownTime != 0) {
                    stopBounceDownTime = SlotConfig.StopBounceDownTime;
                }
                if (SlotConfig.StopBounceUpTime != 0) {
                    stopBounceUpTime = SlotConfig.StopBounceUpTime;
                }

                // Moves the bounce distance down and then back up by the same amount, so the reel
                // ends on the landing index before OnSpinCompleted is raised.
                HOTween.To(this, stopBounceDownTime, new TweenParms()
                           .Prop("ReelPosition", stopBounceDistance * -1, true)
                           .Ease(EaseType.EaseOutQuad)
                           .OnComplete(() => {
                        HOTween.To(this, stopBounceUpTime, new TweenParms()
                           .Prop("ReelPosition", stopBounceDistance, true)
                           .Ease(EaseType.EaseInQuad)
                           .OnComplete(() => SpinComplete()));
                }));
            }
        }));
		
        // Completed is already true here, so every live view is marked as not spinning while the
        // stop tween runs.
        foreach (var symbol in symbolViews) {
            symbol.Spinning = !Completed;
        }
        
        return landingZoneOffset;
    }

    /// <summary>
    /// Unity's bool test on the GameObject skips an instance that is missing or already destroyed;
    /// the field is not cleared afterwards.
    /// </summary>
    public void DestroyRespinAnimations() {
        if (RespinLandingAnimationInstance) {
            Destroy(RespinLandingAnimationInstance);
        }
    }
    
    public void ReelTouched() {
        if (OnReelTouched != null) {
            OnReelTouched(this, EventArgs.Empty);
        }
    }

    public void SpinComplete() {
        if (OnSpinCompleted != null) {
            OnSpinCompleted(this, EventArgs.Empty);
        }
    }

    public event EventHandler OnReelTouched;

    public event EventHandler OnSpinCompleted;
    public event EventHandler OnSpinStarted;

    /// <summary>
    /// Nudges the reel against the given direction at a fifth of SpinSpeed. Without the curve it is
    /// two linear legs of half the time each, out and back, so the net move is zero; with SpinSpeed
    /// 20 and time 1 that is 2 positions each way. With the curve it is one tween over the whole
    /// distance, and where it ends depends on the curve's shape.
    /// </summary>
    public void ShakeReel(float time, int direction = 1) {
        //time is the amount of time we should be off the origin, each way
        
        // yea this is a little jenky
        var speed = SpinSpeed / 5;
        float actualtime = 0;
        float distance = 0;
        if (UseShakeCurve) {
            actualtime = time;
            distance = direction * speed * actualtime;
            HOTween.To(this, speed * -direction, new TweenParms()
            .Prop("ReelPosition", -distance, true)
            .SpeedBased()
            .Ease(ShakeCurve));
        } else {
            actualtime = (time)/2;
            distance = direction * speed * actualtime;
            HOTween.To(this, speed * -direction, new TweenParms()
            .Prop("ReelPosition", -distance, true)
            .SpeedBased()
            .Ease(EaseType.Linear)
            .OnComplete(() => {
                HOTween.To (this, speed * direction, new TweenParms()
                            .Prop("ReelPosition", distance, true)
                            .SpeedBased()
                            .Ease(EaseType.Linear)
                            .OnComplete(() => {
                                
                            }));
                
            }));
        }
    }
    /// <summary>
    /// Wraps any int into [0, Count); with Count 20, -1 gives 19 and 45 gives 5.
    /// </summary>
    public int PosAt(int i) {
        if (i < 0) {
            return Modulo(i, symbols.Count);
        } else {
            return i % symbols.Count;
        }
    }

    /// <summary>
    /// Adds m to a negative remainder so that, for example, -21 mod 20 gives 19 instead of -1.
    /// </summary>
    private static int Modulo(int x, int m) {
        int r = x % m;
        return r < 0 ? r + m : r;
    }

    /// <summary>
    /// Row i counts from the rounded position, so with Count 20 at 7.6, row 1 is index 9. A sticky
    /// view at that row is returned in place of the strip view, and the result is null if neither
    /// exists.
    /// </summary>
    public SymbolView GetSymbolAtRelative(int i) {
        var target = (int)(Math.Round(reelPosition) + symbols.Count + i) % symbols.Count;

        SymbolView result = symbolViews.Find(s => s.CurrentReelIndex == target);
        SymbolView stickyResults = stickySymbolViews.Find(s => s.CurrentStickyPos == i);
        if (stickyResults != null) {
            return stickyResults;
        }
        return result;
    }

    /// <summary>
    /// A null mask dims every visible row. Otherwise the first pass notes a swapped symbol of match
    /// type reel that sits on a masked row; if several do, the last wins. The second pass
    /// highlights the masked rows and every row showing that same symbol, so all rows of such a
    /// symbol light up together.
    /// </summary>
    public void FocusSymbolsInMask(List<bool> mask, tk2dSpriteAnimation animationLibrary, FocusLevel focusLevel, int offset=0) {
        // null mask = "dim everything"
        if (mask == null) {
            for (int i = 0; i < VisibleSymbols; i++) {
                var view = GetSymbolAtRelative(i);
                if (view != null) {
                    view.ShowNotMatch(true);
                }
            }
        } else {
            Symbol specialSymbol = null;
            for (int i = 0; i < mask.Count; i++) {
                var view = GetSymbolAtRelative(i);
                if (view != null && view.SwappedSymbol != null && mask[i] &&  view.SwappedSymbol.MatchAnimationType == "reel") {
                    specialSymbol = view.SwappedSymbol;
                }
            }

            for (int i = 0; i < mask.Count; i++) {
                var view = GetSymbolAtRelative(i);
                if (view != null) {
                    if (mask [i] || (view.SwappedSymbol != null && specialSymbol == view.SwappedSymbol)) {
                        view.ShowMatch(animationLibrary, focusLevel, offset);
                    } else {
                        view.ShowNotMatch(true);
                    }
                }
            }
        }
    }
    
    
    
    /// <summary>
    /// Each visible row must have a view, since the result is used without a null check; rows are
    /// matched by their swapped symbol's name.
    /// </summary>
    public void FocusSymbolsOfName(string symbolName, FocusLevel focusLevel) {
        for (int i = 0; i < VisibleSymbols; i++) {
            var view = GetSymbolAtRelative(i);
            
            if (view.SwappedSymbol != null && view.SwappedSymbol.Name == symbolName) {
                view.ShowMatch(null, focusLevel, 0);
            } else {
                view.ShowNotMatch(true);
            }
        }
    }

    public void DimEverything() {
        for (int i = 0; i < VisibleSymbols; i++) {
            var view = GetSymbolAtRelative(i);
            view.ShowNotMatch(false);
        }
    }

    /// <summary>
    /// Rows whose swapped symbol has the given name, or a name containing "Super_" plus that name,
    /// play their match animation; all other rows are dimmed.
    /// </summary>
    public void BonusAnimateSymbols(Symbol symbol, tk2dSpriteAnimation animationLibrary) {
        for (int i = 0; i < VisibleSymbols; i++) {
            var view = GetSymbolAtRelative(i);
            if (view.SwappedSymbol != null && (view.SwappedSymbol.Name == symbol.Name || view.SwappedSymbol.Name.Contains("Super_" + symbol.Name))) {
                view.DisplaySymbolEffect(view.SwappedSymbol.MatchAnimation, 1);
            } else {
                view.ShowNotMatch(false);
            }
        }
    }

    public int VisibleSymbols {
        get;
        set;
    }

    /// <summary>
    /// Each entry is a row offset from stopPos. The matching view is found through the swap whose
    /// source is that strip index, so only rows filled by ordinary swaps can animate. stopPos +
    /// offset must not be negative, since only % wraps it.
    /// </summary>
    public void DisplayAnticipatingSymbols(int stopPos, List<int> antSymbols) {
        foreach (int sym in antSymbols) {
            int reelIndex = stopPos + sym;
            reelIndex = reelIndex % symbols.Count;
            var swap = Swaps.Find(x => x.Source == reelIndex);
            if (swap == null) {
                continue;
            }
            int target = swap.Target;
            var view = symbolViews.Find(s => s.CurrentReelIndex == target);
            if (view == null) {
                continue;
            }
            view.AnticipationAnimate();
        }
    }

    /// <summary>
    /// The view is looked up when the call is made. After the delay an effect is sent to that
    /// cell's centre; 1.5 seconds later the view switches to the target symbol and flashes.
    /// </summary>
    public void PlaySwapAnimation(int y, Symbol target, string animation, float delay) {
        var symbol = GetSymbolAtRelative(y);
        Sequence seq = new Sequence();
        seq.AppendInterval(delay);
        seq.AppendCallback(() => {
            if (SwapAnimationDoober != null) {
                var spawnedSwapAnimationDoober = Instantiate(SwapAnimationDoober) as SwapAnimationDoober;
                spawnedSwapAnimationDoober.SetTarget(symbol.transform.position + new Vector3(symbol.Size.x/2, (-symbol.Size.y/2), 0));
            }
        });
        seq.AppendInterval(1.5f);
        seq.AppendCallback(() => {
            symbol.SwappedSymbol = target;
            symbol.Flash();
        });
        
        seq.Play();
    }

    public void StopAllSymbolAnimations() {
        foreach (SymbolView view in symbolViews) {
            view.StopSymbolEffect("something"); // WHY DOES THIS NEED PARAMS?
        }
        foreach (SymbolView view in stickySymbolViews) {
            view.StopSymbolEffect("something"); // WHY DOES THIS NEED PARAMS?
        }
    }

	/// <summary>
	/// Views pinned to a row (CurrentStickyPos) rather than a strip index; they do not move with
	/// ReelPosition and sit at z -0.22, in front of strip views at -0.01.
	/// </summary>
	private List<SymbolView> stickySymbolViews;
    /// <summary>
    /// Returns sticky views to the pool, drops sticky overrides, then assigns ReelPosition to
    /// itself so the setter lays out the strip views again.
    /// </summary>
    public void WipeStickySymbols() {
        foreach (SymbolView view in stickySymbolViews) {
            SymbolViewPool.Instance.ReleaseSymbolView(view);
        }
        stickySymbolViews.Clear();
        StickySwaps.Clear();
        ReelPosition = ReelPosition;
    }

    public bool HasStickySymbol() {
        if (stickySymbolViews != null) {
            return stickySymbolViews.Count > 0;
        }
        return false;
    }
    
    /// <summary>
    /// Makes the sticky views match the buff list. Rows missing from the list, and rows whose stuck
    /// symbol changed, lose their view; new views are made and animated in. Releases wait until the
    /// end of the method. Inside this method, symbols is the parameter list of buffs, not the reel
    /// strip.
    /// </summary>
    public void StickySymbols(List<StickySymbolBuff> symbols, float delay) {
        List<SymbolView> toRemove = new List<SymbolView>();
        foreach (var currentSticky in stickySymbolViews) {
            //currently stuck but shouldnt be
            if (symbols.Find(x => x.Y == currentSticky.CurrentStickyPos) == null) {
                toRemove.Add(currentSticky);
            }
        }

        foreach (var buff in symbols) {
            var existing = stickySymbolViews.Find(x=>x.CurrentStickyPos == buff.Y);
            // A row already showing the same stuck symbol keeps its view and is not animated
            // again.
            if (existing != null && existing.Symbol == buff.StuckSymbol) {
                continue;
            }
            if (existing != null) {
                toRemove.Add(existing);
            }

            // GetSymbolAtRelative prefers sticky views, and replaced sticky views are still listed
            // at this point, so this can be the old sticky view rather than the strip view
            // underneath.
            var overlappingView = GetSymbolAtRelative(buff.Y);

            var view = SymbolViewPool.Instance.GetSymbolView(SymbolPrefab.GetComponent<SymbolView>());
            view.ArtSet = ArtSet;
            view.CurrentStickyPos = buff.Y;
            view.Symbol = buff.StuckSymbol;
            view.SwappedSymbol = buff.StuckSymbol;
            view.Spinning = !Completed;

            InitSymbol(view);

            stickySymbolViews.Add(view);

            float relativeStarting = (float)(buff.Y);
            float y = (-Size.y / VisibleSymbols) * (relativeStarting);
            // Placed at its row, in front of the strip view it covers; that view's image is hidden
            // until the impact.
            view.transform.localPosition = new Vector3(0, y, -0.22f);
            view.CalculateClipping();

            overlappingView.SymbolImage.SetActive(false);

            // After the delay it tilts by a random 10 to 30 degrees about y, then eases back to no
            // rotation over 0.55 - delay seconds.
            HOTween.To (view.transform, 0.4f, new TweenParms().Prop("localRotation", Quaternion.Euler(0f, UnityEngine.Random.RandomRange(10f, 30f), 0f), true).Delay(delay).OnComplete(() => {
                HOTween.To(view.transform, .55f - delay, new TweenParms()
                            .Prop("localRotation", Quaternion.identity)
                );
            }));
            // Pops 300 units along -z, then returns to its row position after 0.25 - delay
            // seconds; on arrival it spawns the impact effect at the cell centre, plays the impact
            // sound and shows the covered image again.
            HOTween.To(view.transform, 0.5f,
                       new TweenParms().Prop("localPosition", new Vector3(0, 0, -300f), true).Delay(delay)
                       .Ease(EaseType.EaseOutQuad)
                       .OnComplete(() => {
                        HOTween.To(view.transform, 0.2f,
                                   new TweenParms().Prop("localPosition", new Vector3(0, y, -0.22f))
                                   .Delay((0.25f - delay))
                                   .Ease(EaseType.EaseInExpo)
                                    .OnComplete(() => {
                                        var spawnedEffect = Instantiate(StickyEffect, view.transform.position + new Vector3(view.Size.x/2, -view.Size.y/2, .2f), Quaternion.identity) as GameObject;
                                        SlotsAudioManager.Instance.Play(Resources.Load("Audio/StickyImpact") as AudioClip);
                                        overlappingView.SymbolImage.SetActive(true);
                                    })
                       );
            }));
        }
        
        //remove missing spots
        foreach (SymbolView symbolToRemove in toRemove) {
            SymbolViewPool.Instance.ReleaseSymbolView(symbolToRemove);
            stickySymbolViews.Remove(symbolToRemove);
        }
    }
    
    /*
     * Fancy animation
     */
    public void MeltingStickySymbols(List<StickySymbolBuff> symbols, float delay, List<Symbol> meltingStates, bool endOfSpin,
                                    bool showAnimation = false, GameObject meltingAnimation = null) {
        var changed = false; // Will change the melting sound later
        var added = false;

        foreach (var buffBuff in symbols) {
            var buff = buffBuff as MeltingStickySymbolBuff;
            if (buff.TotalTurns - 1 > 0) {
                //end of spin has been updated but we are not at the end
                //not end of spin matches the pattern above, but we are at the end and its not updated
                var shouldUpdate = (endOfSpin && buff.TurnsRemaining == buff.TotalTurns - 1) || 
                    (!endOfSpin && !(buff.TurnsRemaining == buff.TotalTurns - 1));
                var existing = stickySymbolViews.Find(x=>x.CurrentStickyPos == buff.Y);

                if (existing != null && existing.Symbol == buff.StuckSymbol) {
                    if (endOfSpin && buff.TurnsRemaining == 0) {

                        stickySymbolViews.Remove(existing);

                        //destroy
                        Destroy(existing.gameObject);

                        var symbol = GetSymbolAtRelative(buff.Y);
                        
                        var stick = new StickySwappedIndex {
                            Source = symbol.CurrentReelIndex,
                            SwappedSymbol = meltingStates[buff.TurnsRemaining]
                        };
                        StickySwaps.Add ( stick );
                        symbol.Symbol = meltingStates[buff.TurnsRemaining];
                        symbol.SwappedSymbol = meltingStates[buff.TurnsRemaining];
                        // Each row shows its slice of a reel-tall melting image; row 1 of 3 shows
                        // part 2 of 3.
                        symbol.SwappedSubPart = buff.Y + 1;
                        symbol.SwappedTotalParts = VisibleSymbols;
                        symbol.CalculateClipping();
                        continue;
                    } else if (shouldUpdate) {
                        changed = true;
                        existing.FlashAction(() => {
                            existing.SwappedSymbol = meltingStates[buff.TurnsRemaining];
                            existing.SwappedSubPart = buff.Y + 1;
                            existing.SwappedTotalParts = VisibleSymbols;
                            existing.CalculateClipping();
                        });
                        continue;
                    }
                } else {
                    if (endOfSpin) {
                        var overlappingView = GetSymbolAtRelative(buff.Y);
                        var view = SymbolViewPool.Instance.GetSymbolView(SymbolPrefab.GetComponent<SymbolView>());
                        view.ArtSet = ArtSet;
                        view.CurrentStickyPos = buff.Y;
                        view.Symbol = buff.StuckSymbol;
                        view.SwappedSymbol = buff.StuckSymbol;
                        view.Spinning = !Completed;
                        
                        InitSymbol(view);
                        
                        stickySymbolViews.Add(view);
                        
                        float relativeStarting = (float)(buff.Y);
                        float y = (-Size.y / VisibleSymbols) * (relativeStarting);
                        view.transform.localPosition = new Vector3(0, y, -0.22f);
                        view.CalculateClipping();
                        
                        overlappingView.SymbolImage.SetActive(false);
                        overlappingView.ShouldShowText = false;
                        added = true;
                        view.FlashAction(() => {
                            view.SwappedSymbol = meltingStates[buff.TurnsRemaining];
                            view.SwappedSubPart = buff.Y + 1;
                            view.SwappedTotalParts = VisibleSymbols;
                            view.CalculateClipping();
                        });
                    }                    
                }
            }
        }

        // Plays the melting sound before any wilds have melted
        if (added) {
            // Spawning takes priority over melting when both happened in one call.
            SlotsAudioManager.Instance.PlaySound("MeltingWildSpawn", MachineName);
        } else if (changed) {
            SlotsAudioManager.Instance.PlaySound("MeltingWild", MachineName);
        }

        // Whole page animation thing
        if (showAnimation) {
            // The full-reel animation is created only when there are no buffs; when showAnimation
            // is false, any existing instance is destroyed.
            if (meltingAnimation != null && symbols.Count == 0) {
                MeltingAnimationInstance = Instantiate(meltingAnimation) as GameObject;
                MeltingAnimationInstance.transform.parent = this.transform;
                MeltingAnimationInstance.transform.localPosition = Vector3.zero;
            }
        } else {
            if (MeltingAnimationInstance) {
                Destroy(MeltingAnimationInstance);
            }
        }
    }

    /// <summary>
    /// Reveals hidden symbols: for each buff an effect is spawned slightly in front of its row, the
    /// row's view is set to the stuck symbol with its part data reset, and a sticky swap keeps the
    /// symbol if the view is recycled. Each buff must be a SyncHiddenSymbolBuff.
    /// </summary>
    public void ShowSyncHiddenSymbols(List<StickySymbolBuff> buffSymbols, float delay) {
        foreach (var buffBuff in buffSymbols) {
            var buff = buffBuff as SyncHiddenSymbolBuff;
            var symbol = GetSymbolAtRelative(buffBuff.Y);

            var position = symbol.transform.localPosition;
            position.z -= .2f;

            var spawnedEffect = Instantiate(SyncHiddenPrefab, new Vector3(), Quaternion.identity) as GameObject;
            spawnedEffect.transform.parent = this.transform;
            spawnedEffect.transform.localPosition = position;
            symbol.Symbol = buff.StuckSymbol;
            symbol.SwappedSymbol = buff.StuckSymbol;
            symbol.SetSwappedParts(0, 0, 0);

            var stick = new StickySwappedIndex {
                Source = symbol.CurrentReelIndex,
                SwappedSymbol = buff.StuckSymbol
            };
            StickySwaps.Add ( stick );
        }
    }

    /// <summary>
    /// Steps the reel |i| positions in the sign of i, one position per second: a 0.2 second pause,
    /// an optional sound, a 0.6 second relative tween of one position, then another 0.2 second
    /// pause. Example: i = -2 takes two seconds plus startDelay.
    /// </summary>
    public void Shift(int i, bool audio, float startDelay = 0f, int audioIndex = 0) {
        int rounded = Convert.ToInt32(Math.Round(reelPosition));
        var sign = 1;
        if (i < 0) {
            sign = -1;
        }
        
        var number = Math.Abs(i);
        
        
        Sequence seq = new Sequence();
        if (startDelay > 0) {
            seq.AppendInterval(startDelay);
        }
        for (int index = 0; index < number; index++) {
            seq.AppendInterval(0.2f);
            if (audio) {
                // soundName is declared inside the loop, so each callback has its own copy and
                // appending the index does not pile up; audioIndex 2 plays ShiftingWilds2.
                string soundName = "ShiftingWilds";
                seq.AppendCallback(() => {
                    if (audioIndex > 0) {
                        soundName += audioIndex.ToString();
                        var sound = SlotsAudioManager.Instance.GetSound(soundName, MachineName);
                        if (sound != null) {
                            SlotsAudioManager.Instance.Play (sound, 1f, 0f, 1f);
                        }
                    } else {
                        SlotsAudioManager.Instance.PlaySound (soundName, MachineName);
                    }
                });
            }
            seq.Append(HOTween.To(this, 0.6f, new TweenParms().Prop("ReelPosition", sign, true)));
            seq.AppendInterval(0.2f);
        }
        
        seq.Play();
    }

    /// <summary>
    /// True only from StartSpin until CancelSpinAnimation, so it is already false while a stop
    /// tween and bounce are still running.
    /// </summary>
    public bool IsSpinning() {
        return !Completed;
    }
}
