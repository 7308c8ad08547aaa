/*
 * Holds a settable list of credit amounts stored as doubles.
 */
using System.Collections.Generic;

public class StartingCreditConfig
{
	public List<double> CreditAmount { get; set; }
}
