// Stand-in for tk2dUITextInput (2D Toolkit): a text field; keeps its text. Nothing types into it here.
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
	[SerializeField] string text = "";

	public string Text { get { return text; } set { text = value; } }

	// Private in tk2d; the game calls it. With no keyboard the field is never selected, so there is
	// nothing to deselect.
	public void InputDeselected()
	{
	}
}
