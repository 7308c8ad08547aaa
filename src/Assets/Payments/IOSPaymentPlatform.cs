/*
 * InitPackages marks the platform ready without fetching product data. VerifyiOSPurchase posts a
 * receipt to a remote validator, then takes the first pending attempt in RecentAttempts whose
 * package matches the product, removes it and tracks the verdict for stats.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using System.Linq;

namespace Assets.Payments
{
    public class IOSPaymentPlatform : PaymentPlatform
    {
        public IOSPaymentPlatform()
        {
            RecentAttempts = new List<PurchaseAttempt>();
        }

        /// <summary>
        /// Pending attempts searched by PlatformId; unlike a queue, a receipt can match any entry,
        /// not only the oldest.
        /// </summary>
        private List<PurchaseAttempt> RecentAttempts { get; set; }

        public override void InitPackages(List<PurchasePackage> packages, string[] packageIds)
        {
            DidInit = true;
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
        }

        private IEnumerator VerifyiOSPurchase(string receipt, string product)
        {
            var formData = new WWWForm();
            formData.AddField("receipt", receipt);
            formData.AddField("product", product);
            formData.AddField("app", PlatformConstants.APP_PREFIX);

            var verificationEndpoint = new WWW("http://payments.studio.example/itunesReceiptValidator.php", formData);
            // The coroutine resumes once the request finishes, so the list lookups below see the
            // attempts as they are after the wait.
            yield return verificationEndpoint;

            if (RecentAttempts.Count == 0)
                yield break;

            // The first attempt with this PlatformId wins, so two pending buys of the same product
            // are resolved in list order; no match ends the coroutine without tracking.
            PurchaseAttempt attempt = RecentAttempts.FirstOrDefault(a => a.Package.PlatformId == product);

            if (attempt == null)
                yield break;

            // Removed so a later receipt for the same product pairs with the next matching
            // attempt.
            RecentAttempts.Remove(attempt);

            var package = attempt.Package as CreditPackage;

            if (package != null)
            {
                // A transport error gives Unknown, a reply body different from the product id
                // gives Fake, and an exact match gives Real.
                if (!string.IsNullOrEmpty(verificationEndpoint.error))
                {
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, package.Quantity, package.Price, package is VIPPackage ? ((VIPPackage)package).PointsEarned : 0, PurchaseVerificationResult.Unknown, attempt.Source);
                }
                else if (verificationEndpoint.text != product)
                {
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, package.Quantity, package.Price, package is VIPPackage ? ((VIPPackage)package).PointsEarned : 0, PurchaseVerificationResult.Fake, attempt.Source);
                }
                else
                {
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, package.Quantity, package.Price, package is VIPPackage ? ((VIPPackage)package).PointsEarned : 0, PurchaseVerificationResult.Real, attempt.Source);
                }
            }
            else
            {
                Debug.LogError("Could not track payment verification; can't convert package to valid CreditPackage object.");
            }
        }
    }
}
