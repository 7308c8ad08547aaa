/*
 * Touch-to-begin transition dialog that also carries a TradeSource string.
 */
using Engine;
using UnityEngine;

public class TradeDialog : TouchToBeginTransitionDialog
{
    public TradeDialog()
        : base()
    {
    }

    public string TradeSource { get; set; }
}
