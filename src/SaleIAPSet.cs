/*
 * Adds a settable list of Sale entries to the package lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaleIAPSet : IAPSet
{
	public List<Sale> Sales { get; set; }
}
