/*
 * Shows the credits and VIP points gained from a purchase, counting each up with a HOTween tween
 * over 2.3 seconds. The tweens drive the Credits and VIP properties by name, and each setter
 * rewrites its label, so the text changes on every tween step.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class PurchaseCelebrationDialog : MonoBehaviour
{
    public tk2dUIItem CloseButton;
    public tk2dTextMesh CreditsText;
    public tk2dTextMesh VIPText;

    Tweener CreditTween = null;
    double targetCredits = 0;
    double credits = 0;

    Tweener VIPTween = null;
    double vipCredits = 0;
    double vip = 0;

    private void Start()
    {
        if (CloseButton != null)
        {
            // Close only hides the object, so the running totals are kept if it is shown again.
            CloseButton.OnClick += () =>
                {
                    gameObject.SetActive(false);
                };
        }
    }

    public void SetData(CreditPackage package)
    {
        // credits
        UpdateCredits(package.Quantity);

        // vip 
        VIPPackage vipPackage = package as VIPPackage;
        if (vipPackage != null)
        {
            UpdateVIP(vipPackage.PointsEarned);            
        }
        else
        {
            // Packages that are not VIP packages clear the VIP label.
            VIPText.text = string.Empty;
        }
    }

    public void UpdateCredits(double amount)
    {
        // Amounts accumulate: after 1000 and then 500, the new tween heads for 1500, replacing the
        // earlier tween instead of running two at once.
        targetCredits += amount;
        if (CreditTween != null)
        {
            CreditTween.Kill();
            CreditTween = null;
        }

        // The property name "Credits" is passed as a string, so renaming the property breaks the
        // tween.
        CreditTween = HOTween.To(this, 2.3f, new TweenParms().Prop("Credits", new PlugDouble(targetCredits)));
    }

    public double Credits
    {
        get
        {
            return credits;
        }
        set
        {
            credits = value;
            CreditsText.text = string.Format("+{0:n0}", credits);
        }
    }

    public void UpdateVIP(double amount)
    {
        // Accumulated the same way as credits, so repeated calls count up to the combined point
        // total.
        vipCredits += amount;
        if (VIPTween != null)
        {
            VIPTween.Kill();
            VIPTween = null;
        }

        VIPTween = HOTween.To(this, 2.3f, new TweenParms().Prop("VIP", new PlugDouble(vipCredits)));
    }

    public double VIP
    {
        get
        {
            return vip;
        }
        set
        {
            vip = value;
            VIPText.text = string.Format("+{0:n0} VIP", vip);
        }
    }
}
