/*
 * Sets up a lobby card for one slot machine. Start looks up the machine's bundle by MachineName
 * and compares its level with the user's. An unlocked card wires the play button and shows a blue
 * button. A locked card shows a gray button and its required level. A progressive card refreshes
 * its three jackpot labels every physics step.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using Engine;

public class MapCard : DownloadableLobbyCard
{
	public string LoadType;
	public tk2dUIItem PlayButton;
	public tk2dSlicedSprite PlayButtonSprite;//ui_button_chrome_blue for playbutton
	public GameObject LockedTextObject;
	public GameObject PlayTextObject;
	public tk2dSprite Background;
	public tk2dTextMesh DescriptionText;
	public tk2dSprite HeaderSprite;
	public tk2dTextMesh LockedLevel;
	public GameObject ProgressiveBackground;
	public tk2dTextMesh GrandJackpotText;
	public tk2dTextMesh MajorJackpotText;
	public tk2dTextMesh MiniJackpotText;

	public ActiveOnLevelScript ButtonLevelVFX;
	public bool IsProgressive;
	
	public event EventHandler<MachineClickedEvent> OnPlayClicked;
	
	public void Start()
	{


		DownloadProgressBar.gameObject.SetActive(false);
		// Null means the user's last bundle config has no entry with this machine name.
		var bundleDesc = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == MachineName);

		if( bundleDesc != null)
		{
			if(ButtonLevelVFX != null)
			{
				ButtonLevelVFX.Level = bundleDesc.Level;
			}


			// The click handler is attached only here, so a locked card's button never raises
			// OnPlayClicked.
			if(bundleDesc.Level <= UserManager.Instance.User.Level.LevelNum)
			{
				PlayButton.OnClick += PlayButton_OnClick;
				this.LockedLevel.gameObject.SetActive(false);
				if (LockedTextObject != null && LockedTextObject.gameObject != null)
				{
					LockedTextObject.SetActive(false);
				}
				this.PlayButtonSprite.SetSprite("ui_button_chrome_blue");
			}
			else {
				Debug.Log("LEVEL: " + bundleDesc.Level);
				if(this.PlayButtonSprite.GetComponent<tk2dSpriteAnimator>() != null)
				{
					// The animator is removed before the gray sprite is set so that the locked
					// look is not replaced by animation frames.
					Destroy(this.PlayButtonSprite.GetComponent<tk2dSpriteAnimator>());
				}
				this.PlayButtonSprite.SetSprite("ui_button_chrome_gray");
				if (LockedTextObject != null)
				{
					this.LockedTextObject.SetActive(true);
				}
				this.PlayTextObject.SetActive(false);
				this.LockedLevel.gameObject.SetActive(true);
				if(LockedTextObject != null && LockedTextObject.gameObject != null)
				{
					this.LockedLevel.text = bundleDesc.Level.ToString();
					this.LockedLevel.Commit();
				}
			}
			
			
			// A description starting with "#" holds a vertical offset for the header instead of
			// text. "#-40" moves the header by -40, and "#" alone uses -60. A non-numeric suffix
			// makes int.Parse throw.
			if(HeaderSprite != null  && DescriptionText != null && PlayButton != null && DescriptionText.text.StartsWith("#"))
			{
				var headerOffsetY = -60;
				if(DescriptionText.text.Length > 1)
				{
					headerOffsetY = int.Parse(DescriptionText.text.Substring(1)) ;
				}
				
				HeaderSprite.transform.Translate(new Vector3(0,headerOffsetY,0));
				DescriptionText.gameObject.SetActive(false);
			}
		}
		else {
			// No bundle entry was found, so the button gets this sprite and no click handler.
			PlayButtonSprite.SetSprite("lobby_100");
		}
		
		
		// The labels start blank, and only FixedUpdate fills them, for progressive cards.
		if(GrandJackpotText != null && MajorJackpotText != null && MiniJackpotText != null)
		{
			GrandJackpotText.text = string.Empty;
			MajorJackpotText.text = string.Empty;
			MiniJackpotText.text = string.Empty;
		}
	}
	
	private void PlayButton_OnClick()
	{
		if (OnPlayClicked != null)
		{
			OnPlayClicked(this, new MachineClickedEvent()
			{
				MachineName = this.MachineName,
				LoadType = this.LoadType,
				MachineLevel = this.MachineLevel
			});
		}
	}
	
	
	private void FixedUpdate()
	{
		if(IsProgressive)
		{
			var user = UserManager.Instance.User;
			// Each jackpot defaults to 0 when the user has none stored, and n0 formatting adds
			// group separators with no decimals.
			MiniJackpotText.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "MiniJackpot", 0));
			MajorJackpotText.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "MajorJackpot", 0));
			GrandJackpotText.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "GrandJackpot", 0));
		}
	}
	
	public override void LaunchMachine()
	{
		// Raises the same event as a click, without the level check done in Start.
		PlayButton_OnClick();
	}
	
}

public class MachineClickedEvent : EventArgs
{
	public string MachineName;
	public string LoadType;
	public int MachineLevel;
}
