/*
 * Holds references to one loading-panel entry's sprite and text, for other code to set.
 */
using UnityEngine;

public class LoadingPanelEntry : MonoBehaviour
{
	public tk2dClippedSprite Sprite;
	public tk2dTextMesh Text;
}
