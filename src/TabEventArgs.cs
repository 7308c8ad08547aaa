/*
 * Carries the clicked tab in a TabSet's TabClick event.
 */
using System;

public class TabEventArgs : EventArgs
{
	public TabEventArgs() {}
	public Tab Tab { get; set; }
}
