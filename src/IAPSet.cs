/*
 * Groups the main credit packages with a separate OutOfCredits package list.
 */
using System.Collections.Generic;
using UnityEngine;

public class IAPSet
{
	public List<CreditPackage> Main { get; set; }
	public List<PurchasePackage> OutOfCredits { get; set; }
}
