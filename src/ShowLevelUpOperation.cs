/*
 * At construction, checks whether the user has levelled up and, if so, logs stats for it. Process
 * then opens the level-up dialog, and the operation stays open until that dialog's closed event
 * fires, because AutoComplete is off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class ShowLevelUpOperation : MachineViewOperation
{
    public ShowLevelUpOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
        AutoComplete = false;

        ShouldShow = UserManager.Instance.User.CheckLevelUp(false);
        if (ShouldShow)
        {
            TrackLevelUpStats();
        }
    }

    public bool ShouldShow { get; private set; }
    private UILogic UI { get; set; }

    protected override IEnumerator Process()
    {
        UI = Object.FindObjectOfType<UILogic>();
        User user = UserManager.Instance.User;
        // Without a UILogic in the scene the operation completes right away, so no dialog holds up
        // the sequence.
        if (!ShouldShow || UI == null)
        {
            Complete();
            yield break;
        }

        UI.OnLevelUpDialogClosed += OnLevelUpDialogClosed;
        DialogView dialog = UI.ShowLevelUpDialog(user.Level, false);
    }
    
    private void OnLevelUpDialogClosed()
    {
        // The handler unsubscribes before completing, so one dialog close finishes this operation
        // only once.
        UI.OnLevelUpDialogClosed -= OnLevelUpDialogClosed;
        Complete();
    }
    
    private void TrackLevelUpStats()
    {
        User user = UserManager.Instance.User;
        StatsManager.Instance.LogEvent("levelUp", new Dictionary<string, object> { { "level", user.Level.LevelNum.ToString() } });
        StatsManager.Instance.Milestone("level_" + user.Level.LevelNum);

        if (user.Level.CreditGrant > 0)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", user.Level.CreditGrant);
        }
    }
}
