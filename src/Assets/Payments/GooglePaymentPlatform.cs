/*
 * Runs purchases through the IAP plugin on Android, grants them from the plugin's callbacks, and
 * separately checks each purchase's receipt with a remote validator for stats. InitPackages stores
 * the package list, does one-time setup and requests product data, whose reply goes to
 * ReceiveIAPProducts. That reply sets DidInit through the base class, then consumes and grants
 * items the store still reports as bought. Purchase queues each attempt so the verification event
 * can pair the next receipt with the oldest pending attempt.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using System.Linq;

namespace Assets.Payments
{
    public class GooglePaymentPlatform : PaymentPlatform
    {
        /// <summary>
        /// Static, so the store key setup and the event subscription happen once per process, not
        /// once per instance; later instances only re-request product data.
        /// </summary>
        private static bool didInitConfig = false;

        public GooglePaymentPlatform()
        {
            RecentAttempts = new Queue<PurchaseAttempt>();
        }

        /// <summary>
        /// Attempts in the order Purchase was called; each verification event dequeues one, so
        /// receipts are matched first-in, first-out.
        /// </summary>
        private Queue<PurchaseAttempt> RecentAttempts { get; set; }

        /// <summary>
        /// Set by InitPackages; ConsumeLeftoverItems looks packages up here by PlatformId.
        /// </summary>
        private List<PurchasePackage> Packages { get; set; }

        public override void ReceiveIAPProducts(List<IAPProduct> products)
        {
            base.ReceiveIAPProducts(products);
            // An empty but non-null list still runs the leftover pass, even though the base call
            // has already scheduled a retry.
            if (products != null)
                ConsumeLeftoverItems();
        }

        public override void InitPackages(List<PurchasePackage> packages, string[] packageIds)
        {
            Packages = packages;
            if (!didInitConfig)
            {
                var config = PlatformConstants.GetConfig<GooglePaymentConfig>();
                if (config != null)
                    IAP.init(config.StoreKey);
                // The handler is bound to this instance, and because of the static guard only the
                // first instance ever receives verification events.
                GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += GoogleIABManager_purchaseCompleteAwaitingVerificationEvent;
                didInitConfig = true;
            }

            // Request product data
            IAP.requestProductData(packageIds, packageIds, ReceiveIAPProducts);
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
            // Enqueued before the store call so a verification event has an attempt waiting to
            // pair with.
            RecentAttempts.Enqueue(attempt);
            // Consumable packages use the consuming purchase call; both branches complete or fail
            // the attempt the same way.
            if (attempt.Package.Consumable)
            {
                IAP.purchaseConsumableProduct(attempt.Package.PlatformId, (success, id, error) =>
                {
                    if (success)
                        attempt.TriggerComplete();
                    else
                        attempt.TriggerError(error);
                });
            }
            else
            {
                IAP.purchaseNonconsumableProduct(attempt.Package.PlatformId, (success, id, error) =>
                {
                    if (success)
                        attempt.TriggerComplete();
                    else
                        attempt.TriggerError(error);
                });
            }
        }

        private void ConsumeLeftoverItems()
        {
            // Each item the store still reports as bought is matched to a configured package by
            // PlatformId; items with no match are skipped and left unconsumed.
            foreach (GooglePurchase purchase in IAP.androidPurchasedItems)
            {
                PurchasePackage package = Packages.FirstOrDefault(p => p.PlatformId == purchase.productId);

                if (package == null)
                    continue;

                // The consume result is only logged; the grant below runs right away without
                // waiting for this callback.
                IAP.consumeProduct(package.PlatformId, (success, id, error) =>
                {
                    if (success)
                        Debug.Log("Consumed product after-the-fact successfully: " + id);
                    else
                        Debug.Log("Failed to consume product after-the-fact successfully: " + id + " " + error);
                });

                // Source LeftOver marks grants recovered here rather than from a live purchase.
                PurchaseAttempt attempt = new PurchaseAttempt() { Package = package, Source = "LeftOver" };
                attempt.TriggerComplete();
            }
        }

        private void GoogleIABManager_purchaseCompleteAwaitingVerificationEvent(string data, string signature)
        {
            // An event with no pending attempt is dropped, since there is no attempt to track it
            // against.
            if (RecentAttempts != null && RecentAttempts.Count > 0)
                UnityRunner.Instance.StartCoroutine(VerifyAndroidPurchase(data, signature, RecentAttempts.Dequeue()));
        }

        private static IEnumerator VerifyAndroidPurchase(string data, string signature, PurchaseAttempt attempt)
        {
            var formData = new WWWForm();
            formData.AddField("data", data);
            formData.AddField("signature", signature);
            formData.AddField("product", attempt.Package.PlatformId);
            formData.AddField("app", PlatformConstants.APP_PREFIX);

            // Posts the receipt data, signature, product id and app prefix; the coroutine resumes
            // when the request finishes.
            var verificationEndpoint = new WWW("http://payments.studio.example/androidReceiptValidator.php", formData);
            yield return verificationEndpoint;

            // Only CreditPackage purchases are tracked; VIP packages also report their
            // PointsEarned, other packages report 0.
            var package = attempt.Package as CreditPackage;

            if (package != null)
            {
                // A transport error gives Unknown. Otherwise the reply body must equal the
                // package's PlatformId exactly to count as Real, and anything else is Fake.
                if (!string.IsNullOrEmpty(verificationEndpoint.error))
                {
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, package.Quantity, package.Price, package is VIPPackage ? ((VIPPackage)package).PointsEarned : 0, PurchaseVerificationResult.Unknown, attempt.Source);
                }
                else
                {
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, package.Quantity, package.Price,package is VIPPackage ? ((VIPPackage)package).PointsEarned : 0, verificationEndpoint.text == package.PlatformId ? PurchaseVerificationResult.Real : PurchaseVerificationResult.Fake, attempt.Source);
                }
            }
            else
            {
                Debug.LogError("Could not track payment verification; can't convert package to valid CreditPackage object.");
            }
        }
    }

}
