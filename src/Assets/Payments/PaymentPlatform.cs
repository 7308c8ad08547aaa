/*
 * Base for store back-ends. Subclasses load packages and run purchases, while the shared
 * ReceiveIAPProducts handles the product-data reply by either setting DidInit or scheduling a
 * retry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Payments
{
    public abstract class PaymentPlatform
    {
        public bool DidInit { get; protected set; }

        public abstract void InitPackages(List<PurchasePackage> packages, string[] packageIds);

        public abstract void Purchase(PurchaseAttempt attempt);

        protected PaymentPlatform() {}

        public virtual void ReceiveIAPProducts(List<IAPProduct> products)
        {
            // Null and empty replies are treated alike and lead to another full InitPackages pass
            // after a one-second wait, repeating as long as replies stay empty.
            if (products == null || products.Count == 0)
            {
                Debug.Log("Received null / empty IAP back from requestProductData; retrying...");
                UnityRunner.Instance.StartCoroutine(RetryInitPackages());
            }
            else
            {
                Debug.Log("Successfully received: " + products.Count + " packages from requestProductData.");
                DidInit = true;
            }
        }

        public IEnumerator RetryInitPackages()
        {
            yield return new WaitForSeconds(1);
            // Routes back through PurchaseManager, which re-sends every package and the distinct
            // platform ids to the platform's InitPackages.
            PlatformConstants.PurchaseManager.RetryInitPackages();
            yield return null;
        }
    }
}
