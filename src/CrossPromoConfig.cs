/*
 * Downloads the cross-promotion list as JSON from REMOTE_BASE and turns it into CrossPromotion
 * objects. LoadFromWeb is a coroutine and must be run by a MonoBehaviour; Loaded becomes true only
 * after a parse that does not throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The studio's cross promotions, downloaded from the shared promotion server
/// </summary>
public class CrossPromoConfig
{
	public const string CONFIG_NAME = "CrossPromotions.txt";

	public bool Loaded = false;
	public List<CrossPromotion> CrossPromotions = new List<CrossPromotion>();

	public static string ConfigUrl
	{
		get { return PlatformConstants.REMOTE_BASE + "/CrossPromo/" + CONFIG_NAME; }
	}

	public IEnumerator LoadFromWeb()
	{
		using (WWW www = new WWW(ConfigUrl))
		{
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("Could not load cross promotions: " + www.error);
				yield break;
			}

			try
			{
				// The list is replaced only on success; after a network or parse error, the
				// previous list and Loaded stay as they were.
				CrossPromotions = Parse(Json.Deserialize(www.text));
				Loaded = true;
			}
			catch (Exception e)
			{
				Debug.LogError("Could not parse cross promotions: " + e.Message);
			}
		}
	}

	/// <summary>
	/// Reads either a list of promotions or an object holding it under "CrossPromotions"
	/// </summary>
	public static List<CrossPromotion> Parse(object json)
	{
		List<CrossPromotion> promotions = new List<CrossPromotion>();

		List<object> list = json as List<object>;
		Dictionary<string, object> root = json as Dictionary<string, object>;
		// A top-level list takes precedence over the wrapping object; any other shape, or a
		// missing key, yields an empty list rather than an error.
		if (list == null && root != null && root.ContainsKey("CrossPromotions"))
		{
			list = root["CrossPromotions"] as List<object>;
		}

		if (list == null)
		{
			return promotions;
		}

		foreach (object entry in list)
		{
			Dictionary<string, object> promo = entry as Dictionary<string, object>;
			// Entries that are not objects, or that lack "ID", are skipped silently.
			if (promo != null && promo.ContainsKey("ID"))
			{
				promotions.Add(new CrossPromotion(promo));
			}
		}

		return promotions;
	}
}
