/*
 * Event arguments carrying a single Name string, which the constructor leaves unset.
 */
using System;

public class SlotSelectEventArgs : EventArgs
{
    public SlotSelectEventArgs() { }

    public string Name { get; set; }
}
