/*
 * Charges a package through the Facebook canvas payment dialog and turns the dialog's reply into a
 * completed or failed PurchaseAttempt. InitPackages only marks the platform ready, since no
 * product data is fetched here. Purchase needs a logged-in user and otherwise fails the attempt at
 * once.
 */
using System;
using Engine;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace Assets.Payments
{
    public class FacebookPaymentPlatform : PaymentPlatform
    {
        public FacebookPaymentPlatform() {}

        public override void InitPackages(List<PurchasePackage> packages, string[] packageIds)
        {
            DidInit = true;
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
            if (FB.IsLoggedIn)
            {
                // The dialog is pointed at a per-product page: a PlatformId of x_gold gives
                // REMOTE_GAME_BASE + /OpenGraph/x_gold.html.
                string openGraphURL = PlatformConstants.REMOTE_GAME_BASE + "/OpenGraph/" + attempt.Package.PlatformId + ".html";
                Debug.Log("OpenGraphURL: " + openGraphURL);
                FB.Canvas.Pay(openGraphURL, "purchaseitem", 1, null, null, null, null, null, (IPayResult result) =>
                {
                    Debug.Log("Facebook Purchase: " + result.RawResult);
                    // Success is judged only by the raw reply containing the text completed; any
                    // other reply falls to the error branch with result.Error.
                    bool succeeded = result.RawResult.Contains("completed");
                    CreditPackage package = attempt.Package as CreditPackage;

                    // A package that is not a CreditPackage is failed even when the payment reply
                    // says completed. On success the grant and purchased flag are written before
                    // the purchase is tracked as Real.
                    if (succeeded && package != null)
                    {
                        attempt.TriggerComplete();
                        StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, package.Quantity, package.Price,
                            package is VIPPackage ? ((VIPPackage)package).PointsEarned : 0, PurchaseVerificationResult.Real, attempt.Source);
                    }
                    else if (package == null)
                        attempt.TriggerError("Could not convert PurchaseAttempt package to CreditPackage!");
                    else
                        attempt.TriggerError(result.Error);
                });
            }
            else
            {
                Debug.LogError("User not logged into FB to make purchases");
                attempt.TriggerError("User not logged into FB to make purchases");
            }
        }
    }
}
