/*
 * Event arguments carrying one trade source string, fixed at construction.
 */
using System;

public class FreeSpinEventArgs : EventArgs
{
	public string TradeSource { get; private set; }

	public FreeSpinEventArgs(string tradeSource)
	{
		TradeSource = tradeSource;
	}
}
