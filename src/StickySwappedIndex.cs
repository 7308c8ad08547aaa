/*
 * Plain data pair of an int Source and an Engine.Symbol, with no behavior.
 */
using UnityEngine;

public class StickySwappedIndex
{
    public int Source;
    public Engine.Symbol SwappedSymbol;
}
