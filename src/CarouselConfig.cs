/*
 * Holds a list of shift amounts, each paired with a minimum aspect value.
 */
using System.Collections.Generic;

public class CarouselConfig
{
	public List<ShiftAmount> Shifts;
	
	public class ShiftAmount
	{
		public float AspectMinimum;
		public int Amount;
	}
}
