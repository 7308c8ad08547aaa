using UnityEngine;

public class VIPCarouselLogic : MonoBehaviour 
{
	public tk2dUIItem Button;
	
	// Use this for initialization
	void Start () 
	{
		Button.OnClick += () => 
		{
			// CurrentLobby is set to -1 before the scene switch to LobbyLoader is requested.
			UserManager.Instance.User.CurrentLobby = -1;
			Application.LoadLevel("LobbyLoader");
		};
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
