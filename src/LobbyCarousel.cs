/*
 * Builds and runs the lobby's paged banner carousel. Populate is a coroutine that creates one
 * banner per item in the scroll area's content container and drops items whose experiment variant
 * or runtime condition fails. It can replace a banner's image with a downloaded one and lays the
 * remaining banners out one Spacing apart. Only the card on screen keeps its box colliders
 * enabled. TryAdvancePage moves that state and slides the container to the next or previous card,
 * wrapping at both ends. The arrows and the UpdateCarousel timer both call it, and the
 * LastAdvanced value they share delays the automatic advance after a manual one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;

using Engine;

/// <summary>
/// Controls lobby carousel.
/// </summary>
public class LobbyCarousel : MonoBehaviour 
{
	[Serializable]
    public class CarouselPrefabMap
    {
        public CarouselType CarouselType;
        public GameObject Prefab;
    }

	public tk2dUIScrollableArea ScrollArea;
	public tk2dUIItem LeftScrollArrow;
	public tk2dUIItem RightScrollArrow;
	public String Arrow_Up;
	public String Arrow_Down;
    public Action<CrossPromotion> OnCrossPromoClick { get; set; }
	public GameObject InitialBanner;
    public float Spacing = 18f;
    /// <summary>
    /// Serves both as the timer interval and as the minimum time since the last advance before an
    /// automatic advance.
    /// </summary>
    static TimeSpan DisplayDuration = TimeSpan.FromSeconds(6.0);
	bool IsScrolling {get; set;}

    /// <summary>
    /// Cards are kept in page order, so a card's list index is its page index in TryAdvancePage.
    /// </summary>
    List<GameObject> Cards { get; set; }
    CarouselCrossPromoLogic CrossPromoCard { get; set; }
    /// <summary>
    /// An image that arrives before the cross-promo card exists is kept here until Populate creates
    /// the card.
    /// </summary>
    Texture2D CrossPromoTexture { get; set; }
    DateTime LastAdvanced { get; set; }
	IEnumerator CarouselCoroutine { get; set; }
	bool ArrowsHooked { get; set; }
	

	void Start()
    {
    }

    /// <summary>
    /// Stores the texture even when no cross-promo card exists yet. Populate later passes the
    /// stored texture back through here once it creates the card.
    /// </summary>
    public void SetCrossPromoImage(CrossPromotion crossPromo, Texture2D texture)
    {
	    CrossPromoTexture = texture;
	    if (CrossPromoCard != null)
	    {
		    CrossPromoCard.Config = crossPromo;
		    CrossPromoCard.SetTexture(texture);
	    }
    }
	
    public IEnumerator Populate(List<LobbyCarouselItem> carouselItems)
    {
		if (carouselItems == null)
		{
			yield break;
		}

		// Cards from an earlier call are destroyed first, so repeated calls do not stack banners.
		if (Cards != null)
        {
            foreach(var card in Cards)
                Destroy(card);
        }

		if (ScrollArea == null)
		{
			yield break;
		}
		
        Cards = new List<GameObject>();

        float positionOffset = 0f;
		
		foreach(LobbyCarouselItem item in carouselItems)
		{
			if(item == null)
			{
				continue;
			}
			
			GameObject prefab = null;

			// Prefabs load by name from Resources under CarouselPrefabs. A missing prefab is
			// logged and its item skipped.
			prefab = Resources.Load<GameObject>("CarouselPrefabs/" + item.CarouselPrefab);

			if (prefab == null)
			{
				Debug.LogWarning("Unable to find carousel prefab " + item.CarouselPrefab);
				continue;
			}

            if (!string.IsNullOrEmpty(item.Experiment))
            {
                int variant = UserManager.Instance.GetExperiment(item.Experiment);
                // Variant -1 accepts any assigned variant except 0. Any other value needs an exact
                // match, so item.Variant 2 with assigned variant 1 is skipped.
                if (item.Variant == -1)
                {
                    if(variant == 0)
                        continue;
                }
                else if (item.Variant != variant)
                    continue;
            }

            GameObject instance = Instantiate(prefab) as GameObject;
			instance.transform.parent = ScrollArea.contentContainer.transform;

            // The offset counts only the cards kept so far, so skipped items leave no gap.
            instance.transform.localPosition = new Vector3(positionOffset, 0f, 0f);
			if (item.CarouselType == CarouselType.CrossPromo)
            {
                CrossPromotion promo;
	            // A cross-promo banner needs an available promotion with a carousel image URL, or
	            // the instance is destroyed.
	            if (!LobbyBaseBehaviour.TryGetCrossPromo(out promo) || String.IsNullOrEmpty(promo.CarouselImageURL))
	            {
		            Destroy(instance);
		            continue;
	            }

                CrossPromoCard = instance.GetComponent<CarouselCrossPromoLogic>();
                if (CrossPromoCard != null)
                {
                    AddStats(item.CarouselPrefab, CrossPromoCard.GetComponent<tk2dUIItem>());
                    // The handler reads OnCrossPromoClick at click time, so the delegate may be
                    // assigned after Populate.
                    CrossPromoCard.OnClick += (p) =>
                                              {
                                                  if (OnCrossPromoClick != null)
                                                      OnCrossPromoClick(p);
                                              };
                    SetCrossPromoImage(promo, CrossPromoTexture);
                }
            }
			else if (item.CarouselType == CarouselType.Sale)
			{
				// Sale, watch-to-earn and challenge banners are likewise dropped when their
				// manager has nothing active or available.
				if (SaleManager.Instance.ActiveSale == null)
				{
					Destroy(instance);
					continue;
				}

				var saleLogic = instance.GetComponent<SaleLobbyLogic>();
				if (saleLogic != null && saleLogic.SaleButton != null)
				{
					AddStats(item.CarouselPrefab, saleLogic.SaleButton);
				}
			}
			else if (item.CarouselType == CarouselType.WatchToEarn)
			{
                if (!AdManager.Instance.IncentAdManager.EligableForWatchToEarn() || !AdManager.Instance.IncentAdManager.HasAd)
				{
					Destroy(instance);
					continue;
				}

				var wteLogic = instance.GetComponent<WatchToEarnLobbyLogic>();
				if (wteLogic != null && wteLogic.WatchToEarnButton != null)
				{
					AddStats(item.CarouselPrefab, wteLogic.WatchToEarnButton);
				}
			}
			else if (item.CarouselType == CarouselType.ChallengeGame)
			{
				if (ChallengeManager.Instance.ActiveChallenge == null)
				{
					Destroy(instance);
					continue;
				}
				
				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}
			}
			else if(item.CarouselType == CarouselType.Machine)
			{
				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}
				// Machine banners take their machine and friendly names from the item.
				var logic = instance.GetComponent<MachineCarouselLogic>();
				logic.machineName = item.MachineName;
				logic.friendlyName = item.FriendlyName;
			}
			else
			{
				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}
			}

			if (!string.IsNullOrEmpty(item.CarouselImage))
			{
				string image = item.CarouselImage;

				Debug.Log("Attempting load of: " + image);
				WWW imageDownload = new WWW(image);
				// Populate waits on each download here, so later cards are created in later
				// frames. A failed download keeps the prefab's own art.
				yield return imageDownload;
				
				if (string.IsNullOrEmpty(imageDownload.error))
				{
					// The 2x2 texture is a placeholder that LoadImageIntoTexture resizes to the
					// image. The whole image then becomes one sprite named Image, anchored at its
					// centre.
					Texture2D formattedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
					imageDownload.LoadImageIntoTexture(formattedTexture);
					
					tk2dSprite instanceSprite = instance.GetComponent<tk2dSprite>();
					if (instanceSprite != null)
					{
						tk2dSpriteCollectionData promoSpriteData = tk2dSpriteCollectionData.CreateFromTexture(formattedTexture,
						                                                                                      tk2dSpriteCollectionSize.Default(),
						                                                                                      new string[] { "Image" },
						                                                                                      new Rect[] { new Rect(0, 0, formattedTexture.width, formattedTexture.height)},
						                                                                                      new Vector2[] { new Vector2(formattedTexture.width/2f, formattedTexture.height/2f) });
						instanceSprite.SetSprite(promoSpriteData, "Image");
					}
				}
				else
				{
					Debug.LogError("Error loading profile image: " + image);
				}
			}

			// Every card starts unclickable, and only the visible card gets its colliders back.
			instance.GetComponent<BoxCollider>().enabled = false;
			foreach (var box in instance.GetAllComponentsInChildren<BoxCollider>())
			{
				box.enabled = false;
			}

            Cards.Add(instance);

            // With Spacing 18, three kept cards sit at 0, 18 and 36, and positionOffset ends at
            // 54.
            positionOffset += Spacing;
        }


		if (Cards.Count > 0)
        {
			if (InitialBanner != null)
			{
				InitialBanner.SetActive(false);
			}
			
			Cards[0].GetComponent<BoxCollider>().enabled = true;
			foreach (var box in Cards[0].GetAllComponentsInChildren<BoxCollider>())
			{
				box.enabled = true;
			}
        }
		else
        {
            // With no cards, the method stops before it sets up scrolling, hooks the arrows or
            // logs the completion event.
            yield break;
        }
		
        if (ScrollArea != null)
        {
			// There is one page per card: PageSize is the spacing and ContentLength the total,
			// which is 54 in the example above.
			ScrollArea.PageSize = Spacing;
			ScrollArea.ContentLength = positionOffset;

            // Any running timer is stopped first, so repeated calls keep a single auto-advance
            // loop.
            if (CarouselCoroutine != null)
            {
                StopCoroutine(CarouselCoroutine);
                CarouselCoroutine = null;
            }

			if (positionOffset > 0f)
			{
				CarouselCoroutine = UpdateCarousel();
            	StartCoroutine(CarouselCoroutine);
			}
        }

		// the arrows are hooked once, however often the carousel is populated
		if (LeftScrollArrow != null && !ArrowsHooked)
		{
			LeftScrollArrow.OnClick += () =>
										{
											TryAdvancePage(-1);
											StatsManager.Instance.LogEvent("LobbyArrowClick", new Dictionary<string, object> { { "source", "Left" } });
										};
			LeftScrollArrow.OnDown += () =>
										{
											if (Arrow_Down != null)
												LeftScrollArrow.GetComponentInChildren<tk2dSprite>().SetSprite(Arrow_Down);
										};
			LeftScrollArrow.OnUp += () =>
										{
											if (Arrow_Up != null)
												LeftScrollArrow.GetComponentInChildren<tk2dSprite>().SetSprite(Arrow_Up);
										};
		}
			
		if (RightScrollArrow != null && !ArrowsHooked)
		{
			RightScrollArrow.OnClick += () =>
										{
											TryAdvancePage(1);
											StatsManager.Instance.LogEvent("LobbyArrowClick", new Dictionary<string, object> { { "source", "Right" } });
										};
			RightScrollArrow.OnDown += () =>
										{
											if (Arrow_Down != null)
												RightScrollArrow.GetComponentInChildren<tk2dSprite>().SetSprite(Arrow_Down);
										};
			RightScrollArrow.OnUp += () =>
										{
											if (Arrow_Up != null)
												RightScrollArrow.GetComponentInChildren<tk2dSprite>().SetSprite(Arrow_Up);
										};
		}

		ArrowsHooked = true;

		StatsManager.Instance.LogEvent("Lobby_StartCompleted", new Dictionary<string, object> {{"source", "Carousel"}});
	}

    /// <summary>
    /// Checks once every DisplayDuration and skips a round if less than that has passed since
    /// LastAdvanced. For example, an arrow click 4 s into a wait leaves only 2 s elapsed at the
    /// check, so the advance waits for the following check.
    /// </summary>
    IEnumerator UpdateCarousel()
    {
        while (true)
        {
            yield return new WaitForSeconds((float)DisplayDuration.TotalSeconds);

            if ((DateTime.Now - LastAdvanced) >= DisplayDuration)
                TryAdvancePage(1);
        }
    }
		
	void TryAdvancePage(int direction)
	{				
		 // Calls are ignored while a slide is tweening, so quick clicks cannot stack moves.
		 if (IsScrolling)
			return;
		
		if (Cards == null || Cards.Count == 0 || ScrollArea == null)
			return;
		
		Transform container = ScrollArea.contentContainer.transform;
		
		int oldIndex = 0;
        int newIndex = 0;
			
		// The current page comes from the container offset: x = -36 with PageSize 18 gives index
		// 2.
		oldIndex = (int)Mathf.Round(-container.localPosition.x / ScrollArea.PageSize);
		newIndex = oldIndex + direction;
			
		// Paging wraps both ways: with 3 cards, +1 from index 2 goes to 0, and -1 from index 0
		// goes to 2.
		if (newIndex >= Cards.Count)
			newIndex = 0;
			
		if (newIndex < 0)
			newIndex = Cards.Count - 1;
		
		// Collider state follows the visible card, so only that card accepts clicks.
		Cards[oldIndex].GetComponent<BoxCollider>().enabled = false;
		foreach (var box in Cards[oldIndex].GetAllComponentsInChildren<BoxCollider>())
		{
			box.enabled = false;
		}
		
		Cards[newIndex].GetComponent<BoxCollider>().enabled = true;
		foreach (var box in Cards[newIndex].GetAllComponentsInChildren<BoxCollider>())
		{
			box.enabled = true;
		}
		

        LastAdvanced = DateTime.Now;

		IsScrolling = true;
		// Slides the container to -newIndex * PageSize over 0.2 s while keeping y and z.
		// IsScrolling clears when the tween completes.
		HOTween.To(container, 0.2f, new TweenParms().Prop("localPosition", new Vector3(-newIndex * ScrollArea.PageSize, container.localPosition.y, container.localPosition.z)).OnComplete((t) =>
		{
			IsScrolling = false;
		}));

        StatsManager.Instance.LogEvent("LobbyBannerView", new Dictionary<string, object> { { "source", Cards[newIndex].ToString() } });
	}

	/// <summary>
	/// Logs a banner click tagged with the prefab name captured in the closure. Each call adds
	/// another handler to the button.
	/// </summary>
	void AddStats(string s, tk2dUIItem button)
	{
		button.OnClick += () =>
					{
						StatsManager.Instance.LogEvent("LobbyBannerClick", new Dictionary<string, object> { { "source", s } });
						Debug.Log("clicked " + s);
					};
	}
	
}
