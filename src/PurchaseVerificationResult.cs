/// <summary>
/// Outcome of checking a store receipt with the receipt validator
/// </summary>
public enum PurchaseVerificationResult
{
	Real,
	Fake,
	Unknown
}
