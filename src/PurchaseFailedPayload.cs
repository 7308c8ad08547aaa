/*
 * Data holder for a failed purchase: package, time zone and purchase time.
 */
using System;

public class PurchaseFailedPayload
{
    public PurchaseFailedPayload()
    {
    }

    public string PackageName { get; set; }
    public string TimeZone { get; set; }
    public DateTime PurchaseTime { get; set; }
}
