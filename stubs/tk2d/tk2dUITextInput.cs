// Stand-in for tk2dUITextInput (2D Toolkit): a text field; keeps its text. The player types into it.
using System;
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
	[SerializeField] string text = "";

	// tk2d's inspector message target: typing sends this method to that object.
	public GameObject SendMessageTarget;
	public string SendMessageOnTextChangeMethodName = "";

	public event Action<tk2dUITextInput> OnTextChange;

	public string Text { get { return text; } set { text = value; } }

	// Private in tk2d; the game calls it. With no keyboard the field is never selected, so there is
	// nothing to deselect.
	public void InputDeselected()
	{
	}

	// Stand-in only: the player types this text into the field, which tells its listeners as a keyboard would.
	public void SimulateTyping(string typed)
	{
		text = typed;
		if (OnTextChange != null)
		{
			OnTextChange(this);
		}
		if (SendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnTextChangeMethodName))
		{
			SendMessageTarget.SendMessage(SendMessageOnTextChangeMethodName, this, SendMessageOptions.RequireReceiver);
		}
	}
}
