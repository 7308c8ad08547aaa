/*
 * Plays the lobby's escalating win banner on a timed coroutine: a sprite drops in, the win number
 * pulses and flashes, and later sprites replace earlier ones. FireBigWin logs a stat, stores the
 * type, duration and hit callback, and starts BigWinAnimation by name so CancelBigWin can stop it
 * by that name. Drops come from DropSpriteAndFlashNumbers and removals from ClearSprite, both
 * built from HOTween tweens.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

//For animations for big win, mega win, and epic win in lobby
public class BigWin : MonoBehaviour 
{
	public tk2dSprite Big;
	public tk2dSprite Epic;
	public tk2dSprite Mega;
	public tk2dSprite FiveOfAKind;
	
	public tk2dTextMesh WinningText;

	public List<AudioClip> BigAudio;
	public List<AudioClip> MegaAudio;
	public List<AudioClip> EpicAudio;
	public List<AudioClip> FiveOfAKindAudio;

	public BigWinType WinType;
	
	public float AnimTime;

	public GameObject BigWinExplosion;

	private float winningTextFlash = 0;
	private Action ActionOnHit;
	

	public event Action OnShakeScreen;  //when screen shuold shake

	public event Action<float> OnMusicPlayed; //when the big win music plays

	public event Action OnAnimationHit; //when the animation's impact hits
	
	//Elements drop
	public void DropSpriteAndFlashNumbers(tk2dSprite toDrop, Action actionOnHit)
	{
		// Scale, alpha and position are reset on every drop, so a sprite already shrunk and moved
		// by ClearSprite can drop again.
		toDrop.gameObject.SetActive(true);
		toDrop.color = new Color(1.0f, 1.0f, 1.0f, 0f);
		toDrop.transform.localScale = new Vector3(1,1,1);
		toDrop.transform.localPosition = new Vector3(0,450,0);

		var sequence = new Sequence ();

		// At 0.25 s, when the sprite lands at y 330, the text scale goes to 25 over 0.125 s and
		// then to 20 over 0.25 s. WinningTextFlash peaks at 0.5 and returns to 0 on the same
		// timings.
		sequence.Insert (0.25f, HOTween.To (WinningText, 0.125f, new TweenParms ().Prop ("scale", new Vector3 (25, 25, 25)).Ease(EaseType.EaseOutQuad)));
		sequence.Insert (0.375f, HOTween.To(WinningText, 0.25f, new TweenParms().Prop("scale", new Vector3(20,20,20))
		                                    .Ease(EaseType.EaseInQuad)));

		sequence.Insert (0f, HOTween.To(toDrop.transform, 0.25f, new TweenParms().Prop("localPosition", new Vector3(0,330,0))
		                                    .Ease(EaseType.Linear)));
		sequence.Insert (0f, HOTween.To (toDrop, 0.25f, new TweenParms ().Prop ("color", Color.white).Ease (EaseType.Linear)));

		// HOTween looks up WinningTextFlash by this string, so renaming the property breaks the
		// flash tween.
		sequence.Insert (0.25f, HOTween.To (this, 0.125f, new TweenParms ().Prop ("WinningTextFlash", .5f).Ease (EaseType.EaseOutQuad)));
		sequence.Insert (0.375f, HOTween.To (this, 0.25f, new TweenParms ().Prop ("WinningTextFlash", 0).Ease (EaseType.EaseInQuad)));

		if (actionOnHit != null) {
			sequence.InsertCallback(0.25f, () => actionOnHit());
		}

		sequence.Play ();
	}

	/// <summary>
	/// Three parallel 0.5 s tweens fade the sprite, shrink it to a tenth and drift it toward (120,
	/// 50). The sprite is deactivated when the fade ends.
	/// </summary>
	public void ClearSprite(tk2dSprite toClear)
	{
		//shrink, move & fade out
		HOTween.To(toClear, 0.5f, new TweenParms().Prop("color", new Color(1,1,1, 0))
		           .OnComplete(() => toClear.gameObject.SetActive(false)));

		HOTween.To(toClear.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(.1f,.1f,.1f)));


		HOTween.To(toClear.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(120,50,0)));
	}
	/// <summary>
	/// The setter pushes the value into the text material's _Amount shader float, which is how the
	/// tweens drive the flash.
	/// </summary>
	public float WinningTextFlash
	{
		get {return winningTextFlash; }
		set 
		{
			winningTextFlash = value;
			WinningText.GetComponent<Renderer>().material.SetFloat("_Amount", value);
		}
	}

	public void FireBigWin(float time, BigWinType type, Action actionOnHit)
	{
		// Each type logs one heartbeat count under its own key; five of a kind uses the key
		// 5OfAKind.
		switch (type) {
		case BigWinType.BigWin:
			StatsManager.Instance.AppendHeartbeatStatsData ("BigWin", string.Empty, 1);
			break;
		case BigWinType.MegaWin:
			StatsManager.Instance.AppendHeartbeatStatsData ("MegaWin", string.Empty, 1);
			break;
		case BigWinType.EpicWin:
			StatsManager.Instance.AppendHeartbeatStatsData ("EpicWin", string.Empty, 1);
			break;
		case BigWinType.FiveOfAKind:
			StatsManager.Instance.AppendHeartbeatStatsData ("5OfAKind", string.Empty, 1);
			break;
		}
		
		WinType = type;
		AnimTime = time;
		ActionOnHit = actionOnHit;
		StartCoroutine("BigWinAnimation");
	}

	public IEnumerator BigWinAnimation()
	{
		float timePassed = 0;
		float travelTime = 0.25f;

		// All four sprites are reset to opaque and hidden so leftovers from an earlier or
		// cancelled run don't show.
		var sprites = new List<tk2dSprite>{Big, Epic, Mega, FiveOfAKind};
		foreach(var sprite in sprites)
		{
			sprite.color = new Color(1,1,1, 1);		
			sprite.gameObject.SetActive(false);
		}
		if (WinType == BigWinType.FiveOfAKind) {
			SlotsAudioManager.Instance.PlayFromSet(FiveOfAKindAudio, 1f, 0f);

			DropSpriteAndFlashNumbers(FiveOfAKind, ActionOnHit);

		} else {
			// Mega and epic wins also open with the Big sprite and then escalate.
			DropSpriteAndFlashNumbers (Big, ActionOnHit);
			SlotsAudioManager.Instance.PlayFromSet (BigAudio, 1f, 0f);

			if (WinType == BigWinType.MegaWin || WinType == BigWinType.EpicWin) {

				var rollup = Resources.Load ("Audio/CreditRoll_MusicLoop") as AudioClip;
				float length = SlotsAudioManager.Instance.Play (rollup, 1.0f, 0, AnimTime - 1);
                if (OnMusicPlayed != null)
				OnMusicPlayed(length);

				//Wait before showing mega
				float baseTime = 0;
				// Subtracting travelTime * 2 starts each next drop half a second early. With
				// AnimTime 6, a mega win drops Mega at 2.5 s, and an epic win drops Mega at 1.5 s
				// and Epic at 3 s.
				if (WinType == BigWinType.MegaWin) {
					baseTime = (AnimTime / 2) - travelTime * 2;
				} else {
					baseTime = (AnimTime / 3) - travelTime * 2;
				}
                
				yield return new WaitForSeconds (baseTime);
				timePassed += baseTime;

				ClearSprite (Big);
                DropSpriteAndFlashNumbers(Mega, ActionOnHit);
				SlotsAudioManager.Instance.PlayFromSet (MegaAudio, 1.0f, 0.0f);

			} 

			if (WinType == BigWinType.EpicWin) 
            {
				//Wait before showing epic

				float baseTime = (AnimTime / 3) - travelTime * 2;
				yield return new WaitForSeconds (baseTime);
				timePassed += baseTime;

				ClearSprite (Mega);
				DropSpriteAndFlashNumbers(Epic, ActionOnHit);
				SlotsAudioManager.Instance.PlayFromSet (EpicAudio, 1.0f, 0.0f);

			}
		}
		
		// The two half seconds cover the final flash pause and the 0.5 s clear. With AnimTime 6,
		// an epic win waits 6 - 1 - 3 = 2 s here, and its clear tween ends at 6 s.
		yield return new WaitForSeconds(AnimTime - .5f - .5f - timePassed);
		
		var seq = new Sequence();
		seq.Insert(0, HOTween.To(this, 0.125f, new TweenParms().Prop("WinningTextFlash", .5f).Ease(EaseType.EaseOutQuad)));
		seq.Insert(.125f, HOTween.To(this, 0.25f, new TweenParms().Prop("WinningTextFlash", 0).Ease(EaseType.EaseInQuad)));
		
		seq.Play();
		
		yield return new WaitForSeconds(.5f);       //breath
		
		// Only the final type's sprite is cleared here, because Big and Mega were already cleared
		// when they were replaced.
		ClearSprites();
	}

	public void ClearSprites()
	{
		switch (WinType) {
		case BigWinType.FiveOfAKind:
			ClearSprite(FiveOfAKind);
			break;
		case BigWinType.BigWin:
			ClearSprite(Big);
			break;
		case BigWinType.MegaWin:
			ClearSprite(Mega);
			break;
		case BigWinType.EpicWin:
			ClearSprite(Epic);
			break;
		}
	}
	//Raised by Lobby (after various parts of the animation are complete)
	public void RaiseShake()
	{
		if(OnShakeScreen != null)
			OnShakeScreen();
	}

	public void CancelBigWin()
	{
		// Stopping by name works because FireBigWin started the coroutine by the same string.
		StopCoroutine ("BigWinAnimation");
		var sprites = new List<tk2dSprite>{Big, Epic, Mega, FiveOfAKind};
		foreach(var sprite in sprites)
		{
			sprite.color = new Color(1,1,1, 1);		
			sprite.gameObject.SetActive(false);
		}

	}
}
