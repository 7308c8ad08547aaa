/*
 * Drives the VIP card and the VIP lounge button in the lobby and reacts to purchases made through
 * the PurchaseLobbyLogic on the same object. An experiment value decides whether the lounge
 * appears as a button, and the card button is hidden when it does. After a purchase it refreshes
 * either the VIP lobby view or the card. When the dialog closes, it shows the member card if the
 * user's VIP tier has changed.
 */
using UnityEngine;
using System.Collections.Generic;
using DataUtils;
using Engine;

public class VIPLobbyLogic : MonoBehaviour
{
    #region Externals

    public VIPLobbyView VIPCardView;

    public tk2dUIItem VIPLoungeButton;

    #endregion

    PurchaseLobbyLogic PurchaseLogic { get; set; }

    void Start()
    {

        PurchaseLogic = GetComponent<PurchaseLobbyLogic>();
        if (PurchaseLogic != null)
        {
            // These handlers are detached again in OnDestroy.
            PurchaseLogic.OnPurchaseComplete += OnPurchaseComplete;
            PurchaseLogic.OnPurchaseClose += OnPurchaseClose;
        }

        if (VIPLoungeButton != null)
        {
            VIPCardView.Initialize(true);

            // Only experiment value 1 turns the lounge into a button; any other value shows the
            // card button instead.
            bool shouldVIPLoungeBeButton = (UserManager.Instance.GetExperiment("VIPLobby") == 1);
            VIPLoungeButton.gameObject.SetActive(shouldVIPLoungeBeButton);

            if (VIPCardView != null &&
                VIPCardView.VIPCardButton != null &&
                VIPCardView.VIPCardButton.gameObject != null)
            {
                VIPCardView.VIPCardButton.gameObject.SetActive(!shouldVIPLoungeBeButton);
            }

            if (shouldVIPLoungeBeButton)
            {

                VIPLoungeButton.OnClick += () =>
                {

                    StatsManager.Instance.LogEvent("vipLobbyEnterClick", new Dictionary<string, object>() { { "source", "TopUIButton" } });

                    // CurrentLobby -1 is the value OnPurchaseComplete checks to refresh the VIP
                    // lobby view instead of the card.
                    UserManager.Instance.User.CurrentLobby = -1;
                    Application.LoadLevel("LobbyLoader");

                };

            }
        }
        else
        {
            VIPCardView.Initialize(false);
        }
    }

    void OnPurchaseClose()
    {

        // Compares against the tier the card last showed, so closing with no tier change does
        // nothing; a change is logged and the member card is shown.
        int newVIPTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
        if (newVIPTier == VIPCardView.LastVIPTier)
        {
            return;
        }

        StatsManager.Instance.LogEvent("vipLevelUp", new Dictionary<string, object>() { { "vipTier", newVIPTier } });
        VIPCardView.ShowVIPMemberCard();

    }

    void OnPurchaseComplete()
    {

        // In lobby -1, the LobbyOrthoVIPLogic on this object is refreshed; anywhere else, the card
        // is updated to the newly computed tier.
        if (UserManager.Instance.User.CurrentLobby == -1)
        {

            var lobbyVipLogic = GetComponent<LobbyOrthoVIPLogic>();
            lobbyVipLogic.Refresh();

        }
        else
        {

            int newVipTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
            VIPCardView.UpdateVIPCard(newVipTier);
        }

    }

    void OnDestroy()
    {
        if (PurchaseLogic == null)
        {
            return;
        }

        PurchaseLogic.OnPurchaseComplete -= OnPurchaseComplete;
        PurchaseLogic.OnPurchaseClose -= OnPurchaseClose;
    }

}
