using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
	/// <summary>
	/// Fisher-Yates shuffle in place; the same generator seed gives the same order
	/// </summary>
	public static void Shuffle<T>(this List<T> list, System.Random rng)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = rng.Next(i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// 1st, 2nd, 3rd, 4th ... 11th, 12th, 13th ... 21st
	/// </summary>
	public static string Ordinal(this int n)
	{
		int lastTwo = Math.Abs(n) % 100;
		if (lastTwo >= 11 && lastTwo <= 13)
		{
			return n + "th";
		}

		switch (Math.Abs(n) % 10)
		{
		case 1:
			return n + "st";
		case 2:
			return n + "nd";
		case 3:
			return n + "rd";
		default:
			return n + "th";
		}
	}

	/// <summary>
	/// Components of type T on the object and all its children, inactive ones included
	/// </summary>
	public static IEnumerable<T> GetAllComponentsInChildren<T>(this GameObject go) where T : Component
	{
		return go.GetComponentsInChildren<T>(true);
	}
}
