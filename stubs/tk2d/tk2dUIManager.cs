// Stand-in for tk2dUIManager (2D Toolkit): the UI input manager; holds the UI camera. Input comes from the player instead.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager instance;

	public Camera UICamera { get; set; }

	// As tk2d: the scene's manager, or a new one when there is none.
	public static tk2dUIManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<tk2dUIManager>();
				if (instance == null)
				{
					instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
				}
			}
			return instance;
		}
	}
}
