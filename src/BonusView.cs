/*
 * Declares big-win tiers and focus styles, plus the bonus view contracts: a bonus view can be
 * reset and signals when it completes, and a deal-or-no-deal view adds take and pass events and
 * calls to show offers and the final amount.
 */
using System;
using tk2dRuntime.TileMap;
using UnityEngine;

public enum BigWinType
{
    Not,
    BigWin,
    MegaWin,
    EpicWin,
    FiveOfAKind,
    DoubleExp
}

public interface IBonusView : IView
{
    event Action OnComplete;
    void Reset();
}

public interface IDealOrNoDealBonusView : IBonusView, IView
{
    // Events for VC to subscribe to
    event Action OnTakeDeal;
    event Action OnPassDeal;

    void SetOfferInfo(double low, double high, int tries);
    void SetCurrentOffer(double value, int tries);
    void CompleteBonus(double amount);
}
public enum FocusLevel
{
    Bright,
    Flash,
    Animation,
    FlashAnimation
}
