using System;
using UnityEngine;

/// <summary>
/// The lobby as the game states see it: registers itself as GameStateMachine.Lobby while it lives, so that the
/// lobby game state hears when the lobby asks to be reloaded. The camera shows one page of the lobby at a time:
/// the cards of pages wholly outside its view cannot be touched, as the camera would not let them be; they stay
/// live, as the lobby carousel finds a machine's card by type wherever it is.
/// </summary>
public abstract class LobbyLogic : MonoBehaviour
{
	public abstract event Action ReloadLobby;

	protected virtual void Awake()
	{
		GameStateMachine.Instance.Lobby = this;
		GameStateMachine.Instance.TransitionTo(new LobbyGameState());
	}

	protected virtual void OnDestroy()
	{
		if (GameStateMachine.Instance.Lobby == this)
		{
			GameStateMachine.Instance.Lobby = null;
		}
	}

	protected virtual void LateUpdate()
	{
		tk2dCamera view = tk2dCamera.Instance;
		if (view == null || view.CameraSettings.orthographicSize <= 0f)
		{
			return;
		}

		float pageWidth = view.nativeResolutionWidth / view.CameraSettings.orthographicSize;
		foreach (LobbyPage page in gameObject.GetComponentsInChildren<LobbyPage>(true))
		{
			float offset = page.transform.position.x - view.transform.position.x;
			bool inView = offset > -pageWidth && offset < pageWidth;
			foreach (tk2dUIItem card in page.gameObject.GetComponentsInChildren<tk2dUIItem>(true))
			{
				card.enabled = inView;
			}
		}
	}
}
