// Stand-in for tk2dFont (2D Toolkit): the font source object; holds its font data.
using UnityEngine;

public class tk2dFont : MonoBehaviour
{
	public tk2dFontData data;
}
