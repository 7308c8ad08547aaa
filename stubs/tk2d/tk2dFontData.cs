// Stand-in for tk2dFontData (2D Toolkit): a font asset, known by its name; no glyphs.
public class tk2dFontData : UnityEngine.Object
{
}
