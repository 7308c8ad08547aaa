using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// A Facebook button of the lobby: offers a player who isn't logged in the login prompt, whose OK logs him in,
/// granting the login reward and syncing his save through Facebook; for a player who is, opens the gift inbox.
/// Every button on or under the object does this.
/// </summary>
public class FacebookLobbyLogic : MonoBehaviour
{
	public const string GiftDialogPrefab = "FBGiftDialog";
	public const string LoginPromptPrefab = "FBLoginPrompt";

	private static readonly List<string> ReadPermissions = new List<string> { "public_profile", "email", "user_friends" };

	private bool loggingIn;

	protected virtual void Start()
	{
		foreach (tk2dUIItem button in gameObject.GetComponentsInChildren<tk2dUIItem>(true))
		{
			button.OnClick += FacebookButton_OnClick;
		}
	}

	void FacebookButton_OnClick()
	{
		if (FB.IsLoggedIn)
		{
			OpenGifts();
		}
		else
		{
			ShowLoginPrompt();
		}
	}

	protected void ShowLoginPrompt()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		if (ui == null || ui.DialogManager == null)
		{
			LogIn();
			return;
		}

		FBLoginPrompt prompt = ui.DialogManager.CreateDialog<FBLoginPrompt>(LoginPromptPrefab);
		prompt.Init();
		prompt.OnLoginFacebook = LogIn;
		ui.DialogManager.Queue(prompt, false);
	}

	protected void LogIn()
	{
		if (loggingIn || !FB.IsInitialized)
		{
			return;
		}

		loggingIn = true;
		StatsManager.Instance.LogEvent("fbLoginClick", new Dictionary<string, object> { { "source", "lobby" } });
		FB.LogInWithReadPermissions(ReadPermissions, OnLoginResult);
	}

	void OnLoginResult(ILoginResult result)
	{
		loggingIn = false;
		if (!FB.IsLoggedIn)
		{
			return;
		}

		Engine.User user = UserManager.Instance.User;
		user.IsFBUser = true;
		double reward = UserManager.Instance.GrantLoginReward();
		StatsManager.Instance.LogEvent("fbLoginSuccess", new Dictionary<string, object> { { "source", "lobby" }, { "reward", reward } });
		UserManager.Instance.UpdateFriends();
		UserManager.Instance.Save(true);
		UnityRunner.Instance.StartCoroutine(UserManager.Instance.TryFacebookPersistenceSync());
		PersistedLogicManager.Instance.TournamentManger.UpdatePlayer();
	}

	protected void OpenGifts()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		if (ui == null || ui.DialogManager == null)
		{
			return;
		}

		FBGiftDialog dialog = ui.DialogManager.CreateDialog<FBGiftDialog>(GiftDialogPrefab);
		if (dialog == null)
		{
			return;
		}
		dialog.Init(giftsOpened => UserManager.Instance.Save(true));
		ui.DialogManager.Queue(dialog, false);
	}
}
