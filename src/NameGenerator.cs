/*
 * Produces random display names from two comma-separated text resources. The lists load on first
 * use, and GenerateName returns a first name, a space, a last name and a period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class NameGenerator
{
	public static List<string> FirstNames;
	public static List<string> LastNames;	
	
	public static void LoadNames()
	{
		FirstNames = new List<string>();
		LastNames = new List<string>();
		var file1 = Resources.Load("FirstNames") as TextAsset;
		String line1 = file1.text;
		
		// Each entry is the text between commas as it stands, with surrounding whitespace and line
		// breaks kept.
		var split = line1.Split(',');
		foreach (var s in split)
		{
			FirstNames.Add(s);
		}
		
		var file2 = Resources.Load("LastNames") as TextAsset;
		String line2 = file2.text;
		
		split = line2.Split(',');
		foreach (var s in split)
		{
			LastNames.Add(s);
		}
	}
	
	public static string GenerateName()
	{
		// If either list is missing, both are reloaded, because LoadNames rebuilds both lists.
		if ((FirstNames == null) || (LastNames == null))
		{
			LoadNames();
		}
		string first = GenerateFirst();
		string last = GenerateLast();
		
		return first + " " + last + ".";
	}
	
	public static string GenerateFirst()
	{
		if (FirstNames == null)
		{
			LoadNames();
		}
		// The integer overload of Random.Range excludes its maximum, so the index stays in range.
		// An empty list would make the index access throw.
		int index = UnityEngine.Random.Range(0, FirstNames.Count);
		return FirstNames[index];
	}
	
	public static string GenerateLast()
	{
		if (LastNames == null)
		{
			LoadNames();
		}
		int index = UnityEngine.Random.Range(0, LastNames.Count);
		return LastNames[index];
	}
}
