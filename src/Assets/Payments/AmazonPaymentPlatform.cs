/*
 * Resolves open purchase attempts from purchase events: a success receipt is matched by sku to an
 * open attempt, which is removed, completed and passed to a verification coroutine. A failure
 * carries only a reason, so it fails the first open attempt. A receipt with no match is looked up
 * in the package list from InitPackages, which must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Payments
{
    public class AmazonPaymentPlatform : PaymentPlatform
    {
        public AmazonPaymentPlatform() : base()
        {
            OpenAttempts = new List<PurchaseAttempt>();
        }

        private List<PurchaseAttempt> OpenAttempts { get; set; }
        private List<PurchasePackage> Packages { get; set; }

        public override void InitPackages(List<PurchasePackage> packages, string[] packageIds)
        {
            Packages = packages;
            this.DidInit = true;
        }

        public override void Purchase(PurchaseAttempt attempt)
        {

        }

        private void Amazon_purchaseSuccessfulEvent(AmazonReceipt receipt)
        {
            // If several open attempts share this sku, the earliest in list order is matched.
            var attempt = OpenAttempts.FirstOrDefault(a => a.Package.PlatformId == receipt.sku);
            if (attempt == null)
            {
                HandleUnknownAmazonPurchase(receipt);
                return;
            }

            OpenAttempts.Remove(attempt);
            attempt.TriggerComplete();

            UnityRunner.Instance.StartCoroutine(VerifyAmazonPurchase(receipt, attempt));
        }

        private void HandleUnknownAmazonPurchase(AmazonReceipt receipt)
        {
            var package = Packages.FirstOrDefault(p => p.PlatformId == receipt.sku);

            if (package == null)
            {
                StatsManager.Instance.LogEvent("UnknownAmazonPurchase", new Dictionary<string, object>(){
                                            {"sku", receipt.sku}}, false, 0L, false, 0d);
                return;
            }

            // With no open attempt, a new attempt with source Unknown is created so the package
            // still completes.
            var attempt = new PurchaseAttempt() { Package = package, Source = "Unknown" };
            attempt.TriggerComplete();
        }

        private void Amazon_purchaseFailedEvent(String reason)
        {
            if (OpenAttempts.Count == 0) {
                return;
            }

            // No sku comes with a failure, so it is charged to the first open attempt.
            var attempt = OpenAttempts[0];
            OpenAttempts.RemoveAt(0);
            attempt.TriggerError(reason);
        }

        private static IEnumerator VerifyAmazonPurchase(AmazonReceipt receipt, PurchaseAttempt attempt)
        {
           yield return null;
        }
    }
}
