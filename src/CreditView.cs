/*
 * Mirrors a user's credit balance in a text mesh by subscribing to the user's credit-change event.
 * Rises are animated with HOTween and drops are shown at once. PauseUpdates and ResumeUpdates let
 * callers hold the display still and then catch up to the live balance. The subscription moves
 * with each ListenForChanges call and is removed on destroy.
 */
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class CreditView : MonoBehaviour
{
    public tk2dTextMesh CreditText;

    protected Tweener CreditTween;

    private double credits;

    private User TrackedUser { get; set; }

    private bool PauseUpdate { get; set; }

    public double CreditValue
    {
        get { return this.credits; }
        set
        {
            this.credits = value;
            this.CreditText.text = FormatCurrency(value);
        }
    }

    /// <summary>
    /// Groups thousands and rounds to no decimals, so 1234567.8 shows as 1,234,568.
    /// </summary>
    private string FormatCurrency(double amount)
    {
        return string.Format("{0:#,###0}", amount);
    }

    /// <summary>
    /// Unsubscribes from any previous user first; a null user or a missing text mesh leaves the
    /// view with no subscription.
    /// </summary>
    public void ListenForChanges(Engine.User user)
    {

        if (this.TrackedUser != null)
        {
            this.TrackedUser.OnCreditsChanged -= OnCreditsChanged;
            this.TrackedUser = null;
        }

        if (user == null)
        {
            return;
        }

        if (CreditText == null)
        {
            UnityEngine.Debug.LogError("Credit TextMesh not setup in CreditView");
            return;
        }

        this.CreditValue = user.Credits;

        this.TrackedUser = user;
        this.TrackedUser.OnCreditsChanged += OnCreditsChanged;
    }

    public void PauseUpdates()
    {
        this.PauseUpdate = true;
    }
    /// <summary>
    /// The displayed value, not the balance before the pause, is used as the starting point, so the
    /// catch-up animates from what is on screen.
    /// </summary>
    public void ResumeUpdates()
    {
        this.PauseUpdate = false;
        if (this.TrackedUser.Credits != this.CreditValue)
        {
            OnCreditsChanged(this.CreditValue, this.TrackedUser.Credits);
        }
    }

    /// <summary>
    /// Events that arrive while paused are dropped; ResumeUpdates replays the net difference
    /// instead.
    /// </summary>
    void OnCreditsChanged(double oldValue, double newValue)
    {

        if(this.PauseUpdate)
        {
            return;
        }

        if (this.CreditTween != null)
        {
            this.CreditTween.Kill();
            this.CreditTween = null;
        }
        double deltaAmount = newValue - oldValue;
        //really fast if countdown

        if(newValue < oldValue)
        {
            // Drops are applied instantly, with no animation.
            this.CreditValue = newValue;
        }
        else
        {
            // The duration grows with the gain, 5 seconds plus one per 60,000 credits and capped
            // at 10: +120,000 takes 7 seconds, and +300,000 or more takes 10.
            double tweenTime = 5 + (deltaAmount / 60000);
            if (tweenTime > 10) tweenTime = 10;
            this.CreditTween = HOTween.To(this, (float)tweenTime, new TweenParms().Prop("CreditValue", new PlugDouble(newValue)).Ease(EaseType.Linear));
        }
    }

    void OnDestroy()
    {
        if(this.TrackedUser != null)
        {
            this.TrackedUser.OnCreditsChanged -= OnCreditsChanged;
        }
    }

}
