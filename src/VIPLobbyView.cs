using UnityEngine;

/// <summary>
/// The lobby's VIP card: the player's VIP tier and points. Tapping it shows the VIP member dialog, or, where the
/// lobby has no VIP lounge button and the lounge is open to the player, enters the lounge.
/// </summary>
public class VIPLobbyView : MonoBehaviour
{
	public tk2dUIItem VIPCardButton;
	public tk2dTextMesh TierText;
	public tk2dTextMesh PointsText;
	public tk2dSprite TierJewel;

	private bool initialized;

	/// <summary>The tier the player was last shown as having reached (the card itself may show a newer one).</summary>
	public int LastVIPTier { get; private set; }

	public bool HasLoungeButton { get; private set; }

	public void Initialize(bool hasLoungeButton)
	{
		HasLoungeButton = hasLoungeButton;
		LastVIPTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
		UpdateVIPCard(LastVIPTier);

		if (!initialized && VIPCardButton != null)
		{
			VIPCardButton.OnClick += VIPCardButton_OnClick;
		}
		initialized = true;
	}

	public void UpdateVIPCard(int tier)
	{
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		if (config == null || config.Tiers == null || config.Tiers.Length == 0)
		{
			return;
		}

		VIPTier vipTier = config.Tiers[System.Math.Max(0, System.Math.Min(tier, config.Tiers.Length - 1))];
		if (TierText != null)
		{
			TierText.text = vipTier.Name.ToUpper();
			TierText.Commit();
		}
		if (PointsText != null)
		{
			PointsText.text = Util.CreditFormat(UserManager.Instance.User.GetVIPPoints()) + " VIP POINTS";
			PointsText.Commit();
		}
		if (TierJewel != null)
		{
			TierJewel.SetSprite(vipTier.Name);
		}
	}

	/// <summary>Shows the player his (new) tier in the VIP member dialog and takes it as seen.</summary>
	public void ShowVIPMemberCard()
	{
		ShowMemberDialog(true);
	}

	void VIPCardButton_OnClick()
	{
		if (!HasLoungeButton && UserManager.Instance.GetExperiment("VIPLobby") == 1 && UserManager.Instance.User.CurrentLobby != -1)
		{
			StatsManager.Instance.LogEvent("vipLobbyEnterClick", new System.Collections.Generic.Dictionary<string, object> { { "source", "VIPCard" } });
			UserManager.Instance.User.CurrentLobby = -1;
			Application.LoadLevel("LobbyLoader");
			return;
		}
		ShowMemberDialog(false);
	}

	void ShowMemberDialog(bool showIntro)
	{
		LastVIPTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
		UpdateVIPCard(LastVIPTier);

		UILogic ui = FindObjectOfType<UILogic>();
		if (ui != null && ui.DialogManager != null)
		{
			ui.ShowVIPMemberDialog(showIntro, transform.position);
		}
	}
}
