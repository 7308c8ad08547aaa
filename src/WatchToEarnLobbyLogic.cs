/*
 * Shows the lobby's watch-to-earn button only while the ad manager reports the user eligible and
 * an ad is available, polling once a second while the component is enabled. Clicking the button
 * queues a watch-to-earn dialog tagged with the carousel source.
 */
using System.Collections;
using UnityEngine;

public class WatchToEarnLobbyLogic : MonoBehaviour
{
    public tk2dUIItem WatchToEarnButton;

    private IncentAdManager AdManager { get; set; }

    private Coroutine CheckCoroutine { get; set; }

    void Start()
    {
        AdManager = FindObjectOfType<IncentAdManager>();
        WatchToEarnButton.OnClick += this.WatchToEarnButtonOnClick;
    }

    /// <summary>
    /// OnEnable runs before Start, so the ad manager is looked up here as well; the poll starts
    /// again on each enable.
    /// </summary>
    void OnEnable()
    {
        AdManager = FindObjectOfType<IncentAdManager>();
        this.CheckCoroutine = this.StartCoroutine(this.WteCheckCoroutine());
    }

    /// <summary>
    /// Stopping the stored coroutine keeps a second poll loop from running after the next enable.
    /// </summary>
    void OnDisable()
    {
        if (this.CheckCoroutine != null)
        {
            this.StopCoroutine(this.CheckCoroutine);
        }
    }

    void WatchToEarnButtonOnClick()
    {
        var ui = FindObjectOfType<UILogic>();
        var watchToEarnDialog = ui.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");
        // The dialog is initialised before it is queued, so it is ready when the dialog manager
        // shows it.
        watchToEarnDialog.Init("carousel", true);

        ui.DialogManager.Queue(watchToEarnDialog);
    }

    IEnumerator WteCheckCoroutine()
    {

        while (true)
        {

            var watchToEarnEligible = AdManager.EligableForWatchToEarn();
            if (watchToEarnEligible && AdManager.HasAd)
            {
                // Enable
                if (WatchToEarnButton.gameObject.activeSelf == false)
                {
                    WatchToEarnButton.gameObject.SetActive(true);

                    // The impression is logged only when the button goes from hidden to shown, not
                    // every second while it stays visible.
                    AdManager.LogEvent("watchToEarnButtonImpression", "carousel");
                }
            }
            else
            {
                // Disable
                if (WatchToEarnButton.gameObject.activeSelf)
                {
                    WatchToEarnButton.gameObject.SetActive(false);
                }
            }

            yield return new WaitForSeconds(1);

        }

    }

}
