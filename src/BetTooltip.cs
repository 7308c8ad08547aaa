/*
 * Shows a small popup that pops in by scale and displays either a diamond gain or a level-up, and
 * hides it after a timeout that Update checks. ShowType records which panel is open. Switching
 * panels closes the popup with a tween and reopens it from the close callback. A level-up queues a
 * diamond display in DelayedDiamondCall, so ShowLevel(7, 50) shows "Level 7" for 2 seconds,
 * closes, then shows the diamonds for 3 seconds.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class BetTooltip : MonoBehaviour
{
    public CenteredText DiamondCenteredText;
    public CenteredText LevelCenteredText;

	public Transform ScaleFrom;

    public GameObject RootTooltip;
    public tk2dTextMesh DiamondText;
    public tk2dTextMesh LevelText;

    /// <summary>
    /// Seconds a diamond display stays up; a level display uses 2 seconds instead.
    /// </summary>
    private const int ShowDurationSeconds = 3;
    private Action DelayedDiamondCall;
    private enum Showing
    {
        Nothing,
        Diamonds,
        Level
    }
    private Showing ShowType { get; set; }
    private DateTime HideAtTime { get; set; }

    private void Awake()
    {
        ShowType = Showing.Nothing;
    }

    public void Hide()
    {
        if (ShowType == Showing.Nothing)
        {
            return;
        }

        DelayedDiamondCall = null;
        CloseAnimation(null);
    }

    public void ShowDiamonds(double diamondAmount)
    {
        // Closing first and calling again from the tween's completion means the second call sees
        // Nothing and opens as diamonds.
        if (ShowType == Showing.Level)
        {
            DelayedDiamondCall = null;
            CloseAnimation(() => { ShowDiamonds(diamondAmount); });
            return;
        }

        if (ShowType == Showing.Nothing)
        {
            ShowType = Showing.Diamonds;
            OpenAnimation();
        }

        gameObject.SetActive(true);
        DiamondCenteredText.gameObject.SetActive(true);
        LevelCenteredText.gameObject.SetActive(false);

        DiamondText.text = "+" + Util.CreditFormat(diamondAmount);
        DiamondCenteredText.Recenter();

        // A repeat call while diamonds already show only updates the text and pushes the hide time
        // 3 seconds out; no open tween runs again.
        HideAtTime = DateTime.Now + TimeSpan.FromSeconds(ShowDurationSeconds);
    }

    public void ShowLevel(int level, double diamonds)
    {
        if (ShowType == Showing.Diamonds)
        {
            CloseAnimation(() => { ShowLevel(level, diamonds); });
            return;
        }

        if (ShowType == Showing.Nothing)
        {
            ShowType = Showing.Level;
            OpenAnimation();
        }

        gameObject.SetActive(true);
        DiamondCenteredText.gameObject.SetActive(false);
        LevelCenteredText.gameObject.SetActive(true);

        LevelText.text = "Level " + level;
        LevelCenteredText.Recenter();

        HideAtTime = DateTime.Now + TimeSpan.FromSeconds(2);

        DelayedDiamondCall = () => ShowDiamonds(diamonds);
    }

    private void Update()
    {
        if (ShowType == Showing.Nothing)
        {
            return;
        }

		if (RootTooltip == null) {
			return;
		}

        if (DateTime.Now >= HideAtTime)
        {
            // A queued diamond display takes the place of the close, so a level-up runs straight
            // into its diamond display instead of just hiding.
            if (DelayedDiamondCall != null)
            {
                DelayedDiamondCall();
                DelayedDiamondCall = null;
            }
            else
            {
                CloseAnimation(null);
            }
        }
    }

    private void OpenAnimation()
    {
        RootTooltip.transform.localScale = new Vector3(0, 0, 1);
        HOTween.To(RootTooltip.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)));
    }

    private void CloseAnimation(Action onComplete)
    {
        var tweenParms = new TweenParms().Prop("localScale", new Vector3(0, 0, 1));

        if (onComplete != null)
        {
            tweenParms.OnComplete(() => onComplete());
        }

        HOTween.To(RootTooltip.transform, 0.16f, tweenParms);
        // ShowType becomes Nothing at once, not when the 0.16 second tween ends. Update therefore
        // stops checking, and a Show call during the close reopens from zero scale.
        ShowType = Showing.Nothing;
    }
}
