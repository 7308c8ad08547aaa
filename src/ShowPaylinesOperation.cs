/*
 * Highlights the last spin's wins by showing payline graphics and swapping winning symbols for
 * animated copies, recording each change in an AnimatedEffect so it can be undone. Without
 * CycleLines it shows all wins together for WaitSeconds and then finishes. With CycleLines it
 * loops until skipped, alternating between all wins with a ratio-based message and one win at a
 * time with its payout text, while scatter and wild animations stay up throughout. Completing or
 * skipping restores every symbol and clears the message.
 */
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Engine;

public class ShowPaylinesOperation : MachineViewOperation
{
    public ShowPaylinesOperation(SimpleMachineView view, List<Payline> paylines) : base(view)
    {
        // Running in the background lets Skip succeed regardless of Skippable, and a skip is what
        // ends the endless cycling mode.
        RunInBackground = true;
        Skippable = true;
        SkipBlock = true;
        AllPaylines = paylines;
        AnimatingLines = new List<AnimatedEffect>();
        GlobalAnimations = new List<AnimatedEffect>();
        ScatterWinsAndWildsAlwaysPlay = true;
        // -1 marks the phase that shows all wins together; 0 and above index single wins.
        cycleIndex = -1;

        if (View.LastSpinResult.Spin != null)
        {
            double win = View.LastSpinResult.Spin.GetCreditsAwarded();
            double bet = View.LastSpinResult.Spin.BetAmount;
            
            if (bet > 0)
            {
                WinRatio = win / bet;
            }
        }

        UI = UnityEngine.Object.FindObjectOfType<UILogic>();
    }

    /// <summary>
    /// All PaylineDefinition objects from the machine Config
    /// </summary>
    public List<Payline> AllPaylines { get; set; }
    
    /// <summary>
    /// When enabled, plays all and loops through individually afterwards
    /// </summary>
    public bool CycleLines { get; set; }
    /// <summary>
    /// Duration per payline in seconds when cycling through wins
    /// </summary>
    public float CycleTimeSeconds { get; set; }
    
    /// <summary>
    /// Enables Wild/Scatter symbol animations for all wins
    /// </summary>
    /// <value>
    /// The scatter wins and wilds always play.
    /// </value>
    public bool ScatterWinsAndWildsAlwaysPlay { get; set; }
    
    /// <summary>
    /// When not cycling, wait this long to change which wins are shown.
    /// </summary>
    /// <value>
    /// The wait seconds.
    /// </value>
    public float WaitSeconds { get; set; }
    private int cycleIndex { get; set; }
    private List<AnimatedEffect> AnimatingLines { get; set; }
    private List<AnimatedEffect> GlobalAnimations { get; set; }
    private double WinRatio { get; set; }
    private UILogic UI { get; set; }

    protected override IEnumerator Process()
    {
        List<Winning> winnings = View.LastSpinResult.Spin.Result.Winnings;

        // With no wins the coroutine ends at once, and Execute completes the operation, which
        // clears lines and the message.
        if (winnings.Count == 0)
        {
            yield break;
        }
        
        if (View.Paylines == null)
        {
            Debug.LogError("No Paylines defined in machine view");
            yield break;
        }

        if (Config == null)
            yield break;

        // In this mode the effects stay up for WaitSeconds, after which Execute's auto-complete
        // undoes them.
        if (!CycleLines)
        {
            View.Paylines.HideAllLines();

            foreach (Winning win in winnings)
            {
                AnimatingLines.Add(ShowWin(win));
            }

            yield return new WaitForSeconds(WaitSeconds);
        }
        else
        {
            if (ScatterWinsAndWildsAlwaysPlay)
            {
                BuildGlobalAnimations(winnings);
            }

            User user = UserManager.Instance.User;
            // Only a skip or Complete ends this loop, because nothing inside it sets IsDone.
            while (!IsDone)
            {
                // Each pass first undoes the previous pass's line effects; the global wild and
                // scatter effects are not touched.
                ClearAnimatingLines();
                if (Config == null)
                    yield break;

                if (cycleIndex == -1)
                {
                    foreach (Winning win in winnings)
                    {
                        AnimatingLines.Add(ShowWin(win));
                    }

                    if (View.Machine.Config != null && View.Machine.Config.WinMessages != null && WinRatio > 0)
                    {
                        foreach (WinMessageConfig msgConfig in View.Machine.Config.WinMessages)
                        {
                            // Bands include their minimum and exclude their maximum, and the first
                            // matching band ends the search even if it has no messages. For
                            // example, a ratio of 3 with bands 0–2 and 2–5 picks from the second
                            // band.
                            if (WinRatio >= msgConfig.Minimum && WinRatio < msgConfig.Maximum)
                            {
                                if (msgConfig.Messages != null && msgConfig.Messages.Count > 0)
                                {
                                    string message = msgConfig.Messages[Random.Range(0, msgConfig.Messages.Count)];

                                    ShowMessage(message);
                                }
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Winning win = winnings[cycleIndex % winnings.Count];

                    if (win != null)
                    {
                        AnimatedEffect animEffect = ShowWin(win);
                        AnimatingLines.Add(animEffect);

                        Resource totalScaledPayout = win.Payout.GetScaledPayout(user.BetAmount, user, win.Multiplier);
                        string message = string.Format("Line {0} Pays {1} {2}", animEffect.LineIndex + 1, Util.CreditFormat(totalScaledPayout.Count), totalScaledPayout.Name);
                        ShowMessage(message);
                    }
                }

                // The wait uses wall-clock time and ends early as soon as a skip sets IsDone.
                System.DateTime waitEnd = System.DateTime.Now + System.TimeSpan.FromSeconds(CycleTimeSeconds);
                while (!IsDone && System.DateTime.Now < waitEnd)
                {
                    yield return null;
                }

                // With three wins the sequence is -1, 0, 1, 2, -1, and so on: each full pass shows
                // all wins once and then each win in turn.
                cycleIndex++;
                if (cycleIndex >= winnings.Count)
                {
                    cycleIndex = -1;
                }
            }
        }
    }

    /// <summary>
    /// Undoes both the per-pass and the global effects, so all symbols reappear and the spawned
    /// animations are destroyed.
    /// </summary>
    protected override void OnSkippedOrCompleted()
    {
        ClearAnimatingLines();
        ShowMessage(string.Empty);
        
        foreach (AnimatedEffect animation in GlobalAnimations)
        {
            animation.Reset();
        }
    }

    /// <summary>
    /// Builds the win's mask, shows the payline if the win is a line found in AllPaylines, and
    /// replaces each visible masked symbol with an animated instance at the same local position. A
    /// line win whose payline is not in AllPaylines returns an empty effect and changes nothing.
    /// </summary>
    private AnimatedEffect ShowWin(Winning win)
    {
        MachineMask mask = CreateWinMask(win);
        AnimatedEffect animation = new AnimatedEffect();

        if (win is WinningLine)
        {
            WinningLine line = win as WinningLine;
            Payline lineInfo = line.Payline;
            int index = AllPaylines.IndexOf(lineInfo);

            if (index < 0)
                return animation;

            animation.LineIndex = index;
            View.Paylines.ShowLine(index);
        }

        View.MaskSymbols(mask, (SimpleSymbol s) =>
        {
            // Symbols that are already hidden, such as wilds replaced by a global animation, are
            // skipped so they are not swapped twice or restored by the wrong effect.
            if (!s.gameObject.activeSelf)
                return;

            animation.SymbolsModified.Add(s);
            s.gameObject.SetActive(false);

            GameObject newSymbol = CreateAnimatedSymbol(s.Symbol);
            if (newSymbol != null)
            {
                newSymbol.transform.parent = s.transform.parent;
                newSymbol.transform.localPosition = s.transform.localPosition;
                animation.SpawnedObjects.Add(newSymbol);
            }
        });

        return animation;
    }
    
    /// <summary>
    /// Scatter wins get their full animation here, while line wins contribute only their wild
    /// symbols. These effects sit in GlobalAnimations, so ClearAnimatingLines leaves them playing
    /// between cycle steps.
    /// </summary>
    private void BuildGlobalAnimations(List<Winning> winnings)
    {
        foreach (Winning win in winnings)
        {
            if (win is WinningScatter)
            {
                GlobalAnimations.Add(ShowWin(win));
            }
            else if (win is WinningLine) // Only hides Wilds on Lines...
            {
                MachineMask mask = CreateWinMask(win);

                var wildAnimation = new AnimatedEffect();
                View.MaskSymbols(mask, (SimpleSymbol s) =>
                {
                    if (!s.gameObject.activeSelf || s.Symbol.Type != "Wild")
                        return;

                    wildAnimation.SymbolsModified.Add(s);
                    s.gameObject.SetActive(false);

                    GameObject newSymbol = CreateAnimatedSymbol(s.Symbol);
                    if (newSymbol != null)
                    {
                        newSymbol.transform.parent = s.transform.parent;
                        newSymbol.transform.localPosition = s.transform.localPosition;
                        wildAnimation.SpawnedObjects.Add(newSymbol);
                    }
                });

                GlobalAnimations.Add(wildAnimation);
            }
        }
    }
    
    /// <summary>
    /// Returns a grid of flags indexed by reel and then row, all false at first and sized from
    /// Config. A line win copies its payline's flags for the first payout.Count reels only, so a
    /// 3-symbol win on a 5-reel machine marks reels 0–2. A scatter win sets the cell at each
    /// symbol's x (reel) and y (row).
    /// </summary>
    private MachineMask CreateWinMask(Winning win)
    {
        MachineMask mask = new MachineMask();
        for (int i = 0; i < Config.ReelCount; i++)
        {
            ReelMask reelMask = new ReelMask();
            mask.Add(reelMask);
            for (int j = 0; j < Config.VisibleSymbolsPerReel; j++)
            {
                reelMask.Add(false);
            }
        }

        if (win is WinningLine)
        {
            WinningLine line = win as WinningLine;
            Payout payout = line.Payout;
            Payline lineInfo = line.Payline;
            
            for (int i = 0; i < payout.Count; i++)
            {
                for (int j = 0; j < lineInfo.Mask[i].Count; j++)
                {
                    mask[i][j] = lineInfo.Mask[i][j];
                }
            }
        }
        else if (win is WinningScatter)
        {
            WinningScatter scatter = win as WinningScatter;
            List<SymbolWithPosition> symbols = scatter.Symbols;
            
            foreach (SymbolWithPosition symbol in symbols)
            {
                mask[symbol.x][symbol.y] = true;
            }
        }

        return mask;
    }

    /// <summary>
    /// Records what one win display changed, namely the hidden original symbols and the spawned
    /// animation objects, so that Reset can undo it.
    /// </summary>
    private class AnimatedEffect
    {
        public int LineIndex { get; set; }
        public List<SimpleSymbol> SymbolsModified = new List<SimpleSymbol>();
        public List<GameObject> SpawnedObjects = new List<GameObject>();

        public void Reset()
        {
            foreach (SimpleSymbol symbol in SymbolsModified)
            {
                // The null checks cover objects destroyed elsewhere; clearing the lists afterwards
                // makes a repeated Reset do nothing.
                if (symbol != null && symbol.gameObject != null)
                {
                    symbol.gameObject.SetActive(true);
                }
            }

            foreach (GameObject obj in SpawnedObjects)
            {
                if (obj != null)
                {
                    GameObject.Destroy(obj);
                }
            }

            SymbolsModified.Clear();
            SpawnedObjects.Clear();
        }
    }

    private GameObject CreateAnimatedSymbol(Symbol symbol)
    {
        // For example, MachineName "Foo" and art asset "symbol_cherry" give
        // "FooAnimations/VFX_Win_cherry". The instance is created without a parent, and callers
        // set one.
        string path = View.Root.MachineName + "Animations/VFX_Win_" + symbol.ArtAsset.Replace("symbol_", string.Empty);
        GameObject animPrefab = View.LoadAsset<GameObject>(path);
        if (animPrefab == null)
        {
            Debug.LogError("Failed to find animated symbol: " + path);
            return null;
        }

        GameObject animInstance = (GameObject)GameObject.Instantiate(animPrefab);
        return animInstance;
    }

    private void ClearAnimatingLines()
    {
        View.Paylines.HideAllLines();

        foreach (AnimatedEffect animation in AnimatingLines)
        {
            animation.Reset();
        }

        AnimatingLines.Clear();
    }

    private void ShowMessage(string message)
    {
        // UI is looked up once in the constructor; without it, messages are dropped.
        if (UI == null || UI.CurrentSlotMachineUI == null)
            return;

        UI.CurrentSlotMachineUI.ShowMessage(message);
    }
}
