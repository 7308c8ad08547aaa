/*
 * Plain data record: Source and Target indices plus symbol and part-count overrides.
 */
using UnityEngine;

public class SwappedIndex
{
    public int Source;
    public int Target;
    public Engine.Symbol SymbolOverride;
    public int SubPartOverride;
    public int TotalPartsOverride;
    public int DimensionPartsOverride;
}
