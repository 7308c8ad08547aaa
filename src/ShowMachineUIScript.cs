/*
 * Shows or hides the current slot machine UI after an optional delay and keeps the tournament
 * window in step with it. The window is hidden along with the machine UI, or shown only when the
 * last machine spun in the session allows it.
 */
using UnityEngine;
using System.Collections;
using Engine;

public class ShowMachineUIScript : MonoBehaviour
{
    public bool Visible;
    public float DelaySeconds;

    // Use this for initialization
    IEnumerator Start()
    {

        // With no positive delay, the change happens during Start itself, without waiting a frame.
        if (DelaySeconds > 0)
        {
            yield return new WaitForSeconds(DelaySeconds);
        }

        var ui = FindObjectOfType<UILogic>();
        if (ui == null)
        {
            yield break;
        }

        if (ui.CurrentSlotMachineUI == null)
        {
            yield break;
        }

        ui.CurrentSlotMachineUI.gameObject.SetActive(Visible);

        if (ui.TournamentWindow != null)
        {
            if (Visible == false)
            {
                ui.TournamentWindow.gameObject.SetActive(false);
            }
            else
            {
                // When the machine UI is shown, the window's visibility depends on the last
                // machine spun, not simply on Visible.
                ui.TournamentWindow.gameObject.SetActive(UILogic.CanShowTournamentUI(UserManager.Instance.LastMachineSpunInSession));
            }
        }
    }
}
