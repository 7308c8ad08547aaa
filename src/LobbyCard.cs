/*
 * Binds a lobby card to one machine bundle. Populate sets the art, lock, tags, description and
 * jackpot texts from the bundle, the user's level and the bundle config. While the card is
 * progressive, LateUpdate refreshes the jackpot texts about once a second. A tap on a locked card
 * plays a sound and flips the card briefly. A tap while the machine is still downloading waits for
 * the download. Any other tap passes the bundle to OnClick. External taps and LaunchMachine take
 * the same path.
 */
using System;
using System.Linq;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A machine's card in the lobby: its art, unlock level, tags and jackpots. A populated card is named after its
/// machine; tapping it raises OnClick with the machine's bundle when the machine is unlocked, else shows the lock.
/// </summary>
public class LobbyCard : DownloadableLobbyCard
{
	/// <summary>
	/// A card named with this value has no progressive or high-roller tag and does nothing when
	/// tapped.
	/// </summary>
	public const string ComingSoonCard = "ComingSoon";

	public tk2dSprite Image;
	public tk2dSprite TintableBorder;
	public tk2dTextMesh LevelText;
	public tk2dTextMesh AlternativeLevelUnlockText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh GrandJackpotText;
	public tk2dTextMesh MajorJackpotText;
	public tk2dTextMesh MiniJackpotText;
	public GameObject LockIcon;
	public GameObject RemoteDownloadIcon;
	public GameObject ProgressiveTag;
	public GameObject HighRollerTag;
	public GameObject NewTag;
	public GameObject FeaturedTag;
	public AudioClip LockedSound;
	public bool FlipIfLocked = true;
	public float StayFlippedSeconds = 2f;

	private BundleDescription bundle;
	private float nextJackpotUpdate;
	private bool shining;

	/// <summary>The machine the card shows; the card object takes the machine's name.</summary>
	public BundleDescription Bundle
	{
		get { return bundle; }
		set
		{
			bundle = value;
			if (bundle != null)
			{
				gameObject.name = bundle.Name;
			}
		}
	}

	public Action<BundleDescription> OnClick { get; set; }

	public bool ForceUnlocked { get; set; }
	public bool IsProgressive { get; set; }
	public bool IsHighRoller { get; set; }
	public bool IsFeatured { get; set; }
	public bool IsFlipped { get; set; }

	protected virtual void Awake()
	{
		tk2dUIItem button = GetComponent<tk2dUIItem>();
		if (button == null)
		{
			button = gameObject.AddComponent<tk2dUIItem>();
		}
		// Reuses a click item already on the card, or adds one, so every card gets tap handling.
		button.OnClick += OnClickInternal;
	}

	public virtual void Populate(BundleDescription bundle, bool forceUnlock = false)
	{
		ForceUnlocked = forceUnlock;
		Bundle = bundle;
		if (bundle == null)
		{
			// A null bundle hides the card and skips everything else.
			gameObject.SetActive(false);
			return;
		}

		MachineName = bundle.Name;
		MachineLevel = bundle.Level;
		bool comingSoon = bundle.Name == ComingSoonCard;
		IsProgressive = !comingSoon && GameLogic.IsMachineProgressive(bundle.Name);
		IsHighRoller = !comingSoon && GameLogic.IsHighRoller(bundle.Name);
		// The marker prefix sets the featured flag here; further down it is cut from the text
		// shown.
		IsFeatured = !string.IsNullOrEmpty(bundle.Description) && bundle.Description.StartsWith("FEATURED!");
		bool locked = CanShowLock();

		if (Image != null)
		{
			Texture2D remoteCard;
			// Art loaded from a remote source comes first. After that, a progressive card uses its
			// sprite with the "Progressive" suffix if the collection has one, and otherwise the
			// plain machine sprite.
			if (Util.RemoteLobbyCardMap.TryGetValue(bundle.Name, out remoteCard) && remoteCard != null)
			{
				Tk2dUtil.SwitchToTexture(Image, remoteCard);
			}
			else if (IsProgressive && Image.Collection != null && Image.Collection.GetSpriteIdByName(bundle.Name + "Progressive", -1) != -1)
			{
				Image.SetSprite(bundle.Name + "Progressive");
			}
			else
			{
				Image.SetSprite(bundle.Name);
			}
		}

		if (LevelText != null)
		{
			LevelText.text = locked ? "Level " + bundle.Level : string.Empty;
			LevelText.Commit();
		}
		if (AlternativeLevelUnlockText != null)
		{
			AlternativeLevelUnlockText.text = locked ? bundle.Level.ToString() : string.Empty;
			AlternativeLevelUnlockText.Commit();
		}
		if (LockIcon != null)
		{
			LockIcon.SetActive(locked);
		}
		if (RemoteDownloadIcon != null)
		{
			// The download icon shows only for an unlocked card whose bundle loads remotely (the
			// "Remote" check ignores case) and is not yet loaded.
			RemoteDownloadIcon.SetActive(!locked && string.Equals(bundle.LoadType, "Remote", StringComparison.OrdinalIgnoreCase) && !IsMachineCached());
		}

		if (TintableBorder != null)
		{
			LobbyCardColor color = null;
			if (UserManager.Instance.User.LastBundleConfig != null && UserManager.Instance.User.LastBundleConfig.LobbyCardColors != null)
			{
				color = UserManager.Instance.User.LastBundleConfig.LobbyCardColors.FirstOrDefault(c => c.MachineName == bundle.Name);
			}
			// Color channels come straight from the config entry for this machine. With no entry
			// the border stays white.
			TintableBorder.color = color != null ? new Color(color.RedPercent, color.GreenPercent, color.BluePercent, color.AlphaPercent) : Color.white;
		}

		string description = bundle.Description ?? string.Empty;
		bool isNew = description.StartsWith("NEW!");
		if (isNew)
		{
			// Cuts the 4-character "NEW!" prefix. When both markers are present, NEW! wins and the
			// featured marker stays in the text.
			description = description.Substring(4);
		}
		else if (IsFeatured)
		{
			// Cuts the 9-character "FEATURED!" prefix.
			description = description.Substring(9);
		}
		if (DescriptionText != null)
		{
			// Progressive cards never show a description, and neither does text beginning with
			// "#".
			bool showDescription = description.Length > 0 && !description.StartsWith("#") && !IsProgressive;
			DescriptionText.text = showDescription ? description : string.Empty;
			DescriptionText.gameObject.SetActive(showDescription);
		}

		if (NewTag != null)
		{
			NewTag.SetActive(isNew);
		}
		if (FeaturedTag != null)
		{
			FeaturedTag.SetActive(IsFeatured);
		}
		if (ProgressiveTag != null)
		{
			// A featured card shows only the featured tag, even when it is progressive.
			ProgressiveTag.SetActive(IsProgressive && !IsFeatured);
		}
		if (HighRollerTag != null)
		{
			HighRollerTag.SetActive(IsHighRoller);
		}

		UpdateJackpots();
		// A stale download bar is cleared unless a remote download is still running.
		if (DownloadProgressBar != null && !IsRemoteDownloading())
		{
			ClearDownloadBar();
		}
	}

	protected virtual void LateUpdate()
	{
		if (IsProgressive && Time.time >= nextJackpotUpdate)
		{
			UpdateJackpots();
		}
	}

	private void UpdateJackpots()
	{
		// Schedules the next refresh about one second ahead. LateUpdate then refreshes no more
		// than once per second instead of every frame.
		nextJackpotUpdate = Time.time + 1f;
		SetJackpotText(GrandJackpotText, "GrandJackpot");
		SetJackpotText(MajorJackpotText, "MajorJackpot");
		SetJackpotText(MiniJackpotText, "MiniJackpot");
	}

	private void SetJackpotText(tk2dTextMesh text, string jackpot)
	{
		if (text == null)
		{
			return;
		}
		// Non-progressive cards get empty jackpot texts; the 0 passed in is the fallback value.
		text.text = IsProgressive ? Util.CreditFormat(UserManager.Instance.User.GetJackpot(Bundle.Name, jackpot, 0)) : string.Empty;
		text.Commit();
	}

	protected virtual void OnClickInternal()
	{
		if (Bundle == null || Bundle.Name == ComingSoonCard)
		{
			return;
		}

		if (CanShowLock())
		{
			if (LockedSound != null && SlotsAudioManager.Instance != null)
			{
				SlotsAudioManager.Instance.Play(LockedSound, 1f, 0f, -1f);
			}
			// IsFlipped stops repeat taps from stacking flips. The card turns 180 degrees, stays
			// turned for StayFlippedSeconds, turns back by the same amount, and only then accepts
			// another flip.
			if (FlipIfLocked && !IsFlipped)
			{
				IsFlipped = true;
				HOTween.To(transform, 0.2f, new TweenParms()
					.Prop("rotation", new Vector3(0f, 180f, 0f), true)
					.OnComplete(() => HOTween.To(transform, 0.2f, new TweenParms()
						.Delay(StayFlippedSeconds)
						.Prop("rotation", new Vector3(0f, -180f, 0f), true)
						.OnComplete(() => IsFlipped = false))));
			}
			return;
		}

		// While the machine is still downloading and not yet loaded, the tap waits in a coroutine
		// instead of raising OnClick.
		if (AssetBundleManager.Instance.IsDownloading(Bundle.Name) && !IsMachineCached())
		{
			StartCoroutine(AwaitDownload());
			return;
		}

		if (OnClick != null)
		{
			OnClick(Bundle);
		}
	}

	/// <summary>A tap that comes from elsewhere in the lobby (a carousel banner of this machine).</summary>
	public void OnClickExternal(string friendlyName)
	{
		StatsManager.Instance.LogEvent("lobbyExternalMachineClick", new System.Collections.Generic.Dictionary<string, object>
		{
			{ "machine", MachineName },
			{ "source", friendlyName }
		}, false, 0L, false, 0d);
		OnClickInternal();
	}

	/// <summary>Whether the machine is locked: the player's level is below the machine's, and nothing unlocks it.</summary>
	protected virtual bool CanShowLock()
	{
		if (Bundle == null || ForceUnlocked || Bundle.Name == ComingSoonCard)
		{
			return false;
		}
		// For example, a machine at level 10 is locked for a player at level 8 and unlocked from
		// level 10 on.
		return Bundle.Level > UserManager.Instance.User.Level.LevelNum;
	}

	protected bool IsMachineCached()
	{
		return Bundle != null && AssetBundleManager.Instance.IsMachineLoaded(Bundle.Name);
	}

	public override void LaunchMachine()
	{
		OnClickInternal();
	}

	/// <summary>A short gleam over the card's art.</summary>
	public void Shine()
	{
		if (shining || Image == null || !gameObject.activeInHierarchy)
		{
			return;
		}
		shining = true;
		// Scales the art up by 0.05 and back again, one yoyo pass each way. The shining flag keeps
		// overlapping gleams from starting.
		HOTween.To(Image.transform, 0.15f, new TweenParms()
			.Prop("localScale", new Vector3(0.05f, 0.05f, 0f), true)
			.Loops(2, LoopType.Yoyo)
			.OnComplete(() => shining = false));
	}
}
