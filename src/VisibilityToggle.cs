/*
 * Setting State activates the toggle at that index and deactivates the others, or only logs a
 * warning when the index is past the end. Start applies InitialState unless State was already set.
 */
using UnityEngine;

public class VisibilityToggle : MonoBehaviour
{

	public GameObject[] Toggles;
	public int InitialState = 0;
	
	private bool StateChanged = false;
	private int CurrentState = 0;
	public int State
	{
		set
		{
			CurrentState = value;
			StateChanged = true;
			if (CurrentState < Toggles.Length)
			{	for(int i = 0; i < Toggles.Length; i++)
				{
					Toggles[i].SetActive(i == CurrentState);
				}
			}
			else
			{	Debug.LogWarning("Visibility Toggle on "+gameObject.name+" exceeded definitions");
			}
		}
	}
	
	void Start()
	{
	    if (!StateChanged)
		{	State = InitialState;
		}
		
	}
}
