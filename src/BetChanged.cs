/*
 * Three EventArgs subclasses with settable payloads: a float bet value for bet changes, and a reel
 * index for reel touches and for spin completion.
 */
using System;

public class BetChangedEventArgs : EventArgs
{
    public BetChangedEventArgs()
    {
    }

    public float BetValue { get; set; }
}

public class ReelTouchedEventArgs : EventArgs
{
    public ReelTouchedEventArgs()
    {
    }

    public int ReelIndex { get; set; }
}

public class SpinCompleteEventArgs : EventArgs
{
    public SpinCompleteEventArgs()
    {
    }

    public int ReelIndex { get; set; }
}
