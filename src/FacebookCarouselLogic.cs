/*
 * Shows a login banner until Facebook reports a logged-in user, then swaps once to a gift banner.
 * Start shows the login sprite, hides the gift sprite and attaches click handlers that log a
 * LobbyBannerClick event naming the banner. Start and every Update then check the login state.
 */
using UnityEngine;
using System.Collections.Generic;

using Facebook.Unity;

public class FacebookCarouselLogic : FacebookLobbyLogic
{
	public tk2dSprite LoginSprite;	
	public tk2dSprite GiftSprite;

	/// <summary>
	/// Cleared by the first swap, so later frames leave the sprites alone even if the login state
	/// changes.
	/// </summary>
	bool needSwitch = true;

	protected override void Start ()
	{
		base.Start();
		
		if(null != LoginSprite)
		{
			LoginSprite.gameObject.SetActive(true);
			LoginSprite.gameObject.GetComponent<tk2dUIItem>().OnClick += () => {StatsManager.Instance.LogEvent("LobbyBannerClick",new Dictionary<string, object>{{"source","FacebookCarouselPrefab_Login"}});};
		}

		if(null != GiftSprite)
		{
			GiftSprite.gameObject.SetActive(false);
			GiftSprite.gameObject.GetComponent<tk2dUIItem>().OnClick += () => {StatsManager.Instance.LogEvent("LobbyBannerClick",new Dictionary<string, object>{{"source","FacebookCarouselPrefab_Gift"}});};
		}
		
		IsLoggedIn(FB.IsLoggedIn && needSwitch);
	}

	public void Update() 
	{
		IsLoggedIn(FB.IsLoggedIn && needSwitch);
	}

	void IsLoggedIn(bool switchBanner)
	{
		if(switchBanner)
		{
			if(null != LoginSprite)
			{
				LoginSprite.gameObject.SetActive(false);
			}

			if(null != GiftSprite)
			{
				GiftSprite.gameObject.SetActive(true);
			}
			
			needSwitch = false;
		}
	}
}
