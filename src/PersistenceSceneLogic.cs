/*
 * Scene script that loads the LobbyLoader scene on start.
 */
using UnityEngine;

public class PersistenceSceneLogic : MonoBehaviour
{
	void Start()
	{
		Application.LoadLevel("LobbyLoader");
	}
}
