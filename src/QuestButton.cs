/*
 * Plays a short sliding "doinker" badge animation on the quest button whenever the user manager
 * reports quest progress or a quest-complete reminder. Completion and progress use different
 * sprites. It subscribes in Awake and unsubscribes in OnDestroy, so the UserManager instance must
 * already exist when the button wakes.
 */
using Holoville.HOTween;
using UnityEngine;

public class QuestButton : MonoBehaviour
{
    public GameObject Star;
    public tk2dSprite Doinker;
    public GameObject Particles;

    void Awake()
    {
        UserManager.Instance.QuestCompleteReminder += Instance_QuestComplete;
        UserManager.Instance.QuestProgress += Instance_QuestProgress;

        Doinker.gameObject.SetActive(false);
    }

    void Instance_QuestProgress(Achievement achievement)
    {
        ShowDoinker(false);
    }

    void Instance_QuestComplete()
    {
        ShowDoinker(true);
    }

    /// <summary>
    /// Each call snaps the badge back to its start position, so back-to-back events restart from
    /// the same place. Earlier tweens are not stopped here.
    /// </summary>
    private void ShowDoinker(bool newAchievement)
    {
        Doinker.gameObject.SetActive(true);

        if (newAchievement)
        {
            Doinker.SetSprite("boinker_newachievement_side");
        }
        else
        {
            Doinker.SetSprite("boinker_progress_side");
        }

        Doinker.transform.localPosition = new Vector3(78.50485f, -2.028732f, 0f);

        // Eight yoyo loops of 0.5 seconds make four out-and-back slides, about 4 seconds in all,
        // before the completion callback hides the badge.
        Tweener doinkerTween = HOTween.To(Doinker.transform, 0.5f,
            new TweenParms()
                .Prop("localPosition", new Vector3(113.2014f, -2.028732f, 0f))
                .Loops(8)
            .OnComplete(() => Doinker.gameObject.SetActive(false))
        );
        doinkerTween.loopType = LoopType.Yoyo;
    }

    void OnDestroy()
    {
        UserManager.Instance.QuestCompleteReminder -= Instance_QuestComplete;
        UserManager.Instance.QuestProgress -= Instance_QuestProgress;
    }
}
