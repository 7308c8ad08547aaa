using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The multi-game promotions, downloaded from the shared promotion server, and the images preloaded for them
/// </summary>
public class MultiPromoConfig
{
	public const string CONFIG_NAME = "MultiPromo.txt";

	private static MultiPromoConfig instance;

	private bool downloaded = false;

	/// <summary>True once the entry images have been asked for</summary>
	public bool Preloaded = false;

	public List<MultiPromo> MultiPromos = new List<MultiPromo>();

	/// <summary>Preloaded entry images by url</summary>
	public Dictionary<string, Texture2D> Images = new Dictionary<string, Texture2D>();

	private MultiPromoConfig()
	{
	}

	#region Singleton

	public static MultiPromoConfig Instance
	{
		get
		{
			return instance ?? (instance = new MultiPromoConfig());
		}
	}

	#endregion Singleton

	/// <summary>
	/// True once the promotions are downloaded and one of them is running
	/// </summary>
	public bool Loaded
	{
		get { return downloaded && ValidMultiPromo != null; }
	}

	public static string ConfigUrl
	{
		get { return PlatformConstants.REMOTE_BASE + "/CrossPromo/" + CONFIG_NAME; }
	}

	/// <summary>
	/// The first promotion running now, with the entries of other games only; null when none
	/// </summary>
	public MultiPromo ValidMultiPromo
	{
		get
		{
			MultiPromo promo = MultiPromos.FirstOrDefault(p => p.IsValid(DateTime.Now));
			if (promo == null)
			{
				return null;
			}

			return new MultiPromo
			{
				ID = promo.ID,
				Start = promo.Start,
				End = promo.End,
				Entries = promo.Entries.Where(e => e.GameCode != PlatformConstants.APP_PREFIX).ToList()
			};
		}
	}

	public IEnumerator LoadFromWeb()
	{
		if (downloaded)
		{
			yield break;
		}

		using (WWW www = new WWW(ConfigUrl))
		{
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("Could not load multi promotions: " + www.error);
				yield break;
			}

			try
			{
				MultiPromos = Parse(Json.Deserialize(www.text));
				downloaded = true;
			}
			catch (Exception e)
			{
				Debug.LogError("Could not parse multi promotions: " + e.Message);
			}
		}
	}

	/// <summary>
	/// Reads either a list of promotions or an object holding it under "MultiPromos"
	/// </summary>
	public static List<MultiPromo> Parse(object json)
	{
		List<object> list = json as List<object>;
		Dictionary<string, object> root = json as Dictionary<string, object>;
		if (list == null && root != null && root.ContainsKey("MultiPromos"))
		{
			list = root["MultiPromos"] as List<object>;
		}

		if (list == null)
		{
			return new List<MultiPromo>();
		}

		return list.OfType<Dictionary<string, object>>().Select(p => new MultiPromo(p)).ToList();
	}

	public IEnumerator PreloadEntryImage(string url)
	{
		Preloaded = true;

		if (string.IsNullOrEmpty(url) || Images.ContainsKey(url))
		{
			yield break;
		}

		using (WWW www = new WWW(url))
		{
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("Could not preload promotion image " + url + ": " + www.error);
				yield break;
			}

			Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			www.LoadImageIntoTexture(texture);
			Images[url] = texture;
		}
	}
}
