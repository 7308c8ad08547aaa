/*
 * Holds a callback and a float time; Valid starts true on construction.
 */
using System;

public class TimerEntry
{
    public TimerEntry()
    {
        Valid = true;
    }
    public Action Callback;
    public float Time;
    public bool Valid;
}
