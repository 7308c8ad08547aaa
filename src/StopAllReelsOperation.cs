using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

///
/// Stop All Reels Operation
///
/// This operation stops the reels of the SimpleMachineView.
/// By default, this will highlight the Bonus Symbols and play the
/// appropriate Anticipation sounds and animations associated with
/// stopping a reel and seeing bonus symbols.
///
public class StopAllReelsOperation : MachineViewOperation
{
    /// <summary>
    /// Pairs a hidden reel symbol with the animated copy shown in its place, so clearing can
    /// restore the original.
    /// </summary>
    private class HighlightedBonusSymbol
    {
        public SimpleSymbol Symbol { get; set; }
        public GameObject Instance { get; set; }
    }

    private List<HighlightedBonusSymbol> HighlightedBonusSymbols = new List<HighlightedBonusSymbol>();

    /// <summary>
    /// secondsBetweenStops is the delay between successive stop commands. Completion comes from the
    /// last reel's stop event, not from the end of Process.
    /// </summary>
    public StopAllReelsOperation(SimpleMachineView view, float secondsBetweenStops = 0.5f) : base(view)
    {
        HighlightBonusSymbols = true;
        AutoComplete = false;
        Skippable = false;
        StopTimeSeconds = secondsBetweenStops;
    }
                
    public AnimationCurve StopCurve { get; set; }
    public bool HighlightBonusSymbols { get; set; }
    private float StopTimeSeconds { get; set; }
    private bool QuickStop { get; set; }
    private DateTime NextStopTime { get; set; }
    private bool PlayedQuickStopSoundOnce = false;
    private GameObject AnticipationInstance { get; set; }

    protected override IEnumerator Process()
    {
        var result = View.LastSpinResult.Spin;
        var anticipation = result != null ? result.Result.AnticipationResults : null;

        if (result == null || View.Reels.Count == 0)
        {
            Debug.LogError("Unable to stop reels. Unknown reel or stop position");
            yield break;
        }

        // Add Event Listeners to all but the last reel (Anticipation Play)
        // and the last reel (to stop sounds and clear anticipation)
        for (int reelIndex = 0; reelIndex < View.Reels.Count; ++reelIndex)
        {
            if (reelIndex == View.Reels.Count - 1)
            {
                View.Reels[reelIndex].OnReelStopped += this.OnLastReelStopped;
            }
            else
            {
                View.Reels[reelIndex].OnReelStopped += this.OnAnyButLastReelStopped;
            }
        }

        // Stop the first reel
        NextStopTime = DateTime.Now + TimeSpan.FromSeconds(StopTimeSeconds);

        for (int reelIndex = 0; reelIndex < View.Reels.Count; ++reelIndex)
        {
            var reel = View.Reels[reelIndex];
            // FinalPositions must hold one stop position per reel.
            reel.StopAt(result.Result.FinalPositions[reelIndex]);

            // See if we're suppose to do anticipation
            if (anticipation != null && anticipation.Reels.Count > 0)
            {
                var nextReelIndex = reelIndex + 1;

                // anticipation.Reels[0] is the first reel index to get anticipation, and every
                // later reel gets it too. Example: value 2 with 5 reels anticipates reels 2, 3 and
                // 4.
                if (nextReelIndex >= anticipation.Reels[0]
                    && nextReelIndex < View.Reels.Count)
                {
                    var nextReel = View.Reels[nextReelIndex];
                    
                    NextStopTime = DateTime.Now + TimeSpan.FromSeconds(StopTimeSeconds);

                    // Wait until it's time to stop the next reel
                    while (!QuickStop && DateTime.Now < NextStopTime)
                    {
                        yield return null;
                    }

                    // The next reel is sped up even during a quick stop.
                    nextReel.VelocityY *= 1.4f;

                    if (!QuickStop)
                    {
                        if (View.ReelAnticipationPrefab != null)
                        {
                            // Only one anticipation overlay exists at a time. It moves to each
                            // anticipated reel in turn.
                            ClearAnticipation();
                            AnticipationInstance = Util.InstantiateOnParent(
                                View.ReelAnticipationPrefab, nextReel.transform);
                        }
                        this.View.Root.Sound.Play("AnticipationBuildup", false, true);

                        // Wait enough time for anticipation to play
                        NextStopTime = DateTime.Now + TimeSpan.FromSeconds(3.0);
                    }
                }
            }

            // Wait until it's time to stop the next reel OR we're stopping quickly
            while (!QuickStop && DateTime.Now < NextStopTime)
            {
                yield return null;
            }

            // Wait until it's time to stop the next reel
            NextStopTime = DateTime.Now + TimeSpan.FromSeconds(StopTimeSeconds);
        }
    }

    public override bool Skip()
    {
        // When we skip, we need to start stopping the reels at 
        // an increased velocity/acceleration; but we still need wait
        // until the current "timer" is finished (i.e. this reel has
        // negative or zero velocity)
        QuickStop = true;
        // Returning false keeps the operation running. With QuickStop set, the waits end
        // immediately, so all remaining reels are told to stop in the same frame.
        return false;
    }

    protected override void OnSkippedOrCompleted()
    {
        ClearHighlightedBonusSymbols();
    }

    private void OnLastReelStopped(SimpleReelView reelView)
    {
        // Unhook event
        reelView.OnReelStopped -= this.OnLastReelStopped;

        // Stop sound
        View.Root.Sound.Stop(Sound.ReelSpin);

        // Play reel stopping sound
        PlayReelStopSound(reelView);

        // Clear Anticipation        
        ClearAnticipation();
        // Removes the highlights from earlier reels once the last reel has landed.
        ClearHighlightedBonusSymbols();

        // Play stop tween
        if (StopCurve == null)
        {
            Complete();
        }
        else
        {
            // Complete runs after the last reel's stop curve finishes, or immediately when there
            // is no curve.
            reelView.FollowCurve(StopCurve, Complete);
        }
    }

    private void OnAnyButLastReelStopped(SimpleReelView reelView)
    {
        // Unbind Event
        reelView.OnReelStopped -= this.OnAnyButLastReelStopped;

        // Play reel stopping sound
        PlayReelStopSound(reelView);

        // Without a stop curve, no bonus symbols are highlighted.
        if (StopCurve == null)
        {
            return;
        }

        // Play a stop tween and then highlight any bonus symbols on the reel
        reelView.FollowCurve(StopCurve, () =>
        {
            if (!this.HighlightBonusSymbols)
            {
                return;
            }

            // The curve can finish after the operation is done, and highlights created then would
            // never be cleared.
            if (this.IsDone)
            {
                return;
            }

            // See if any of the symbols are bonus symbols
            for (int i = 0; i < reelView.VisibleSymbolHeight; ++i)
            {
                var symbol = reelView.GetSymbolAtIndex(i);

                // A symbol counts as a bonus symbol when it has an anticipation animation. The
                // animated copy takes its parent and local position while the original is hidden.
                if (!String.IsNullOrEmpty(symbol.Symbol.AnticipationAnimation))
                {
                    GameObject instance = CreateAnimatedSymbol(symbol.Symbol);

                    if (instance != null)
                    {
                        instance.transform.parent = symbol.transform.parent;
                        instance.transform.localPosition = symbol.transform.localPosition;
                        symbol.gameObject.SetActive(false);

                        HighlightedBonusSymbols.Add(new HighlightedBonusSymbol()
                        {
                            Instance = instance,
                            Symbol = symbol
                        });
                    }
                }
            }
        });
    }

    // Unhighlight any highlighted bonus symbols and delete instances
    private void ClearHighlightedBonusSymbols()
    {
        foreach (var bonus in HighlightedBonusSymbols)
        {
            bonus.Symbol.gameObject.SetActive(true);
            GameObject.Destroy(bonus.Instance);
        }

        HighlightedBonusSymbols.Clear();
    }

    private GameObject CreateAnimatedSymbol(Engine.Symbol symbol)
    {
        // Example: machine "Foo" with art asset "symbol_wild" loads "FooAnimations/VFX_Win_wild".
        var resourcePath = View.Root.MachineName + "Animations/VFX_Win_" + symbol.ArtAsset.Replace("symbol_", String.Empty);

        var asset = View.LoadAsset<GameObject>(resourcePath);
        if (asset == null)
        {
            Debug.LogError("Failed to find animated symbol: " + resourcePath);
            return null;
        }

        return GameObject.Instantiate(asset);
    }

    // Destroy the Anticipation instance if there is one
    private void ClearAnticipation()
    {
        if (AnticipationInstance == null)
        {
            return;
        }

        GameObject.Destroy(AnticipationInstance);
        AnticipationInstance = null;
    }

    // Play Reel Stop Sound
    private void PlayReelStopSound(SimpleReelView reelView)
    {
        // During a quick stop the reels land together, so only the first reel to stop plays a
        // sound.
        if (QuickStop)
        {
            if (PlayedQuickStopSoundOnce)
            {
                return;
            }
            PlayedQuickStopSoundOnce = true;
        }
        
        var anticipation = View.LastSpinResult.Spin.Result.AnticipationResults;
        if (anticipation != null && anticipation.Symbols != null && anticipation.Symbols.Count > 0)
        {
            // See if this reelview is a reel with hit symbols on it
            var thisReelHasHitSymbols = false;
            var reelIndex = View.Reels.IndexOf(reelView);
                        
            foreach (var hitPoint in anticipation.Symbols)
            {                
                // hitPoint.x holds the reel index as a float and is truncated for the comparison.
                if ((int)hitPoint.x == reelIndex)
                {
                    // Yes this reel has a bunch of stuff on it                    
                    thisReelHasHitSymbols = true;  
                }
            }

            // Reels holding anticipation symbols play the hit sound when one is set. All other
            // reels play the ordinary stop tick.
            if (thisReelHasHitSymbols)
            {
                var hitSound = anticipation.HitSound;
                if (!String.IsNullOrEmpty(hitSound))
                {
                    View.Root.Sound.Play(hitSound, true, false);
                }
                else
                {
                    View.Root.Sound.Play(Sound.ReelStop);
                }
            }
            else
            {
                View.Root.Sound.Play(Sound.ReelStop);
            }
        }
        else
        {
            // Just play a low tick sound on reel stop
            View.Root.Sound.Play(Sound.ReelStop);
        }
    }
}
