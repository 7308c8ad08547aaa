using DataUtils;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class NumberTweenScript : MonoBehaviour
{
    private double internalValue;
    private string TextFormat { get; set; }
    public tk2dTextMesh TextMesh { get; set; }

    public double Value
    {
        get { return this.internalValue; }
        set
        {
            this.internalValue = value;
            // Without a format nothing is drawn, so setting Value before Tween only stores it.
            if (TextMesh != null && TextFormat != null)
            {
                TextMesh.text = string.Format(TextFormat, Util.CreditFormat(this.internalValue));
            }
        }
    }

    void Start()
    {
        Init();
    }

    private void Init()
    {
        // Runs from both Start and Tween; a TextMesh that is already set is kept.
        if (TextMesh != null) return;

        TextMesh = GetComponent<tk2dTextMesh>();
        if (TextMesh == null)
            // If there's no TextMesh this object shouldn't have this script
            enabled = false;
        else if (!enabled)
            // Make sure the object has this script enabled
            enabled = true;
    }

    /// Easy way to tween a specific number value.
    /// from = Value to rool up from (is set instantly so no need to manually use start value)
    /// to = Value to end up on
    /// duration = Tween duration
    /// format = How to display the string in the text mesh (i.e: "${0}");
    /// delay = How long to wait before starting the tween
    /// calback = Delegate to be called when the tween is complete
    public Tweener Tween(double from, double to, float duration, string format = null, float delay = 0, TweenDelegate.TweenCallback callback = null)
    {
        // Calling Init here lets Tween be used before Start has run.
        Init();
        if (format == null) format = "{0}";

        TextFormat = format;
        // The tween animates Value by name, starting from whatever it holds when created, which is
        // why from is assigned first.
        TweenParms tp = new TweenParms()
            .Prop("Value", new PlugDouble(to))
            .Ease(EaseType.Linear);
        // A zero delay is skipped, leaving the default.
        if (delay != 0) tp.Delay(delay);
        if (callback != null) tp.OnComplete(callback);

        // Set initial value
        Value = from;

        // Create tween
        return HOTween.To(this, duration, tp);
    }
}
