/// <summary>
/// Empty base type that payment-store settings classes derive from.
/// </summary>
public class PaymentConfig {}
