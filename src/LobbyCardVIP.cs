/*
 * Fills a VIP lobby card from a bundle description and gates its use on the player's VIP tier.
 * Populate picks the card art and looks up the machine's lounge unlock tier, which names and skins
 * the lock, rope, back face and tier labels. It also sets the tags, the description text and the
 * border tint. CanShowLock compares the player's computed tier with that unlock tier, and
 * Populate, OnClickInternal and RefreshLock all use it, so a locked card flips over when clicked
 * instead of raising OnClick. RefreshLock reapplies only the lock and rope state after Populate
 * has run.
 */
using UnityEngine;
using System;
using System.Linq;
using Holoville.HOTween;
using Engine;

public class LobbyCardVIP : LobbyCard
{
	public GameObject ComingSoonIcon;
	public tk2dSprite Rope;
	public tk2dSprite BackSprite;
	public tk2dTextMesh BackTier;
	public override void Populate(BundleDescription bundle, bool forceUnlock = false)
	{
		ForceUnlocked = forceUnlock;
		
		if (bundle == null)
		{
			this.gameObject.SetActive(false);
			return;
		}
		
		Bundle = bundle;


		IsProgressive = GameLogic.IsMachineProgressive(bundle.Name);

		VIPTier[] vipTiers = PlatformConstants.GetConfig<VIPConfig>().Tiers;

		if (Image != null)
		{
			if (bundle != null)
			{
				// A texture registered under this machine name replaces the collection sprite. A
				// null entry leaves the current art unchanged.
				if (Util.RemoteLobbyCardMap.ContainsKey(bundle.Name))
				{
					Texture2D newTexture = Util.RemoteLobbyCardMap[bundle.Name];
					
					if (newTexture != null)
					{
						Tk2dUtil.SwitchToTexture(this.Image, newTexture);
					}
				}
				else
				{
					string spriteName = bundle.Name;
					// The progressive variant is used only if the collection holds a sprite named
					// with the machine name plus Progressive. Otherwise the plain name is kept.
					if (IsProgressive && Image.Collection.GetSpriteIdByName(spriteName + "Progressive") != -1)
					{
						spriteName += "Progressive";
					}

					if (spriteName.Contains("ComingSoon"))
					{
						Image.SetSprite("ComingSoon");
						if (ComingSoonIcon != null)
						{
							ComingSoonIcon.SetActive(true);
						}
					}
					else
					{
						Image.SetSprite(spriteName);
						if (ComingSoonIcon != null)
						{
							ComingSoonIcon.SetActive(false);
						}
					}
				}
				
				// When the untrimmed sprite height matches this exact value, the image is moved
				// down by adding the offset to its current local position.
				if (this.Image.CurrentSprite.GetUntrimmedBounds().size.y == 19.8125f)
				{
					this.Image.transform.localPosition += new Vector3(0, -3.8125f, 0);
				}
			}
		}

		if (bundle != null)
		{
			// Tier 0 is the fallback when no lounge config names this machine, and the first match
			// wins. The value indexes vipTiers directly, so it must lie within the configured
			// tiers.
			int vipLevel = 0;
			foreach(VIPLoungeConfig loungeConfig in UserManager.Instance.User.LastBundleConfig.VIPLoungeConfigs)
			{
				if (loungeConfig.MachineName == Bundle.Name)
				{
					vipLevel = loungeConfig.UnlockTier;
					break;
				}
			}

			if (LevelText != null)
			{
				LevelText.text = vipTiers[vipLevel].Name.ToUpper();
				LevelText.Commit();
				BackTier.text = vipTiers[vipLevel].Name.ToUpper();
				BackTier.Commit();
			}

			if (LockIcon != null)
			{
				// A coming-soon card hides the lock whatever the player's tier.
				if (ComingSoonIcon.activeSelf == true)
				{
					LockIcon.SetActive(false);
				}
				else
				{
					LockIcon.SetActive(CanShowLock());
				}
				// The lock, back and coming-soon sprites are all looked up by the tier's name, so
				// the collection needs a sprite for each tier name.
				LockIcon.GetComponent<tk2dSprite>().SetSprite(vipTiers[vipLevel].Name);
				BackSprite.SetSprite(vipTiers[vipLevel].Name);
			}

			if (Rope != null)
			{
				Rope.gameObject.SetActive(LockIcon.activeSelf || ComingSoonIcon.activeSelf);
			}

			if (ComingSoonIcon != null)
			{
				ComingSoonIcon.GetComponent<tk2dSprite>().SetSprite(vipTiers[vipLevel].Name);
			}

			if (RemoteDownloadIcon != null)
			{
				// The download icon shows only on unlocked cards whose load type is remote, in any
				// letter case, and whose machine is not cached yet.
				RemoteDownloadIcon.SetActive(!CanShowLock() && bundle.LoadType.ToLower() == "remote" && !IsMachineCached());
			}

			if (TintableBorder != null)
			{
				var colors = UserManager.Instance.User.LastBundleConfig.LobbyCardColors;
				if (colors != null)
				{
					LobbyCardColor color = colors.FirstOrDefault(c => c.MachineName == bundle.Name);
					if (color != null)
					{
						TintableBorder.color = new Color(color.RedPercent, color.GreenPercent, color.BluePercent, color.AlphaPercent);
					}
				}
			}
			
			if (AlternativeLevelUnlockText != null)
			{
				AlternativeLevelUnlockText.text = this.Bundle.Level.ToString();
			}
			
			MachineName = Bundle.Name;
			IsHighRoller = GameLogic.IsHighRoller(bundle.Name);
			IsFeatured = !string.IsNullOrEmpty(bundle.Description) && bundle.Description.StartsWith("FEATURED!");

			// A featured card shows only the featured tag, never the progressive one.
			if (this.ProgressiveTag != null && IsProgressive && !IsFeatured) // Only turn on tag if featured is missing
			{
				this.ProgressiveTag.SetActive(true);
			}
			if (this.HighRollerTag != null && IsHighRoller)
			{
				this.HighRollerTag.SetActive(true);
			}


			if (this.DescriptionText != null)
			{
				// The description is hidden when it is empty, starts with '#', or belongs to a
				// progressive card. Otherwise the prefix is cut by its length: 'NEW!Big wins'
				// keeps 'Big wins' and turns on NewTag.
				if (string.IsNullOrEmpty(bundle.Description) ||
					bundle.Description.StartsWith("#") || IsProgressive)
						DescriptionText.gameObject.SetActive(false);
				else
				{
					string description = bundle.Description;
					if (description.StartsWith("NEW!"))
					{
						if (NewTag != null)
							NewTag.SetActive(true);
						description = description.Substring(4);
					}
					else if (description.StartsWith("FEATURED!"))
					{
						description = description.Substring(9);	
					}

					DescriptionText.text = description;
				}
			}
			
		    if (FeaturedTag != null && IsFeatured)
		    {
		        this.FeaturedTag.SetActive(true);
		    }

		}

		// The jackpot labels are cleared only when all three exist.
		if (this.GrandJackpotText != null && MajorJackpotText != null && MiniJackpotText != null)
		{
			GrandJackpotText.text = String.Empty;
			MajorJackpotText.text = String.Empty;
			MiniJackpotText.text = String.Empty;
		}
	}
	
	protected override void OnClickInternal()
	{
		// Clicks on coming-soon cards are ignored.
		if (ComingSoonIcon.activeSelf == true)
		{
			return;
		}

		if (this.CanShowLock())
		{
			// IsFlipped blocks a second flip while one runs, and it clears only when the return
			// tween ends.
			if (this.FlipIfLocked && !this.IsFlipped)
			{
				if (this.LockedSound != null)
				{
					SlotsAudioManager.Instance.Play(LockedSound, 1.0f, 0.0f, -1.0f);
				}
				
				this.IsFlipped = true;
				
				// The rotation is relative. It turns +180 over 0.2 s to show the back, then after
				// StayFlippedSeconds a -180 turn restores the starting orientation.
				HOTween.To(this.gameObject.transform,
				    0.2f,
					new TweenParms()
						.Prop("rotation", new Vector3(0.0f, 180.0f, 0.0f), true)
						.OnComplete((t) =>
						            {
							            HOTween.To(this.gameObject.transform,
							                0.2f,
							                new TweenParms().Delay(StayFlippedSeconds)
													.Prop("rotation", new Vector3(0.0f, -180.0f, 0.0f), true)
													.OnComplete((t2) =>
													    {
															this.IsFlipped = false;
														}
													)
												);
						            }
						)
				);
				
			}
		}
		else if (this.OnClick != null)
		{
            this.OnClick(this.Bundle);
		}
	}

    protected override bool CanShowLock()
    {
        if (Bundle == null)
        {
            return false;
        }

        if (this.ForceUnlocked)
        {
            return false;
        }

        // With the default of 999, a machine missing from the lounge configs counts as locked
        // below tier 999, while Populate labels the same machine with tier 0.
        int lockLevel = 999;
        foreach (VIPLoungeConfig loungeConfig in UserManager.Instance.User.LastBundleConfig.VIPLoungeConfigs)
        {
            if (Bundle.Name == loungeConfig.MachineName)
            {
                lockLevel = loungeConfig.UnlockTier;
                break;
            }
        }

        // The card is locked when the player's tier is below the unlock tier: tier 2 against
        // UnlockTier 3 is locked, and tier 3 is not.
        return VIPUserEx.CalculateVIPTier(UserManager.Instance.User) < lockLevel;
    }

    /// <summary>
    /// Repeats Populate's lock and rope steps without touching the art or text, so it can be called
    /// when the player's tier changes.
    /// </summary>
    public void RefreshLock()
    {
        if (this.LockIcon != null)
        {
            if (ComingSoonIcon.activeSelf == true)
            {
                LockIcon.SetActive(false);
            }
            else
            {
                LockIcon.SetActive(CanShowLock());
            }
        }

        if (Rope != null)
        {
            Rope.gameObject.SetActive(LockIcon.activeSelf || ComingSoonIcon.activeSelf);
        }
    }
}
