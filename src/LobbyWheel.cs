/*
 * Runs a twelve-slot reward wheel with rim lights, a ticking pointer and a prize display. Start
 * builds the symbols and lights. Update acts on the spin state, and the Rotation setter is the
 * only place the wheel image moves; it records LastRotationDelta, which UpdateArrow uses to tick
 * the pointer on pegs. The spin buttons only raise OnSpinClick, and the listener calls StartSpin,
 * then StopAtReward once the result is known, and UpdatePayouts to fill in amounts. The state
 * moves from Idle to Starting in StartSpin, to Spinning when that tween completes, to Ending in
 * StopAtReward, and back to Idle when the final tween completes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Engine.Config;
using Parse;

public class LobbyWheel : MonoBehaviour {
	// All values are in radians
	private const float TwoPI = 2 * Mathf.PI;
	private const float HalfPI = Mathf.PI / 2;
	// All slices are equal
	private const int NumSymbols = 12;
	private const float MaxSpeed = 4;
	/// <summary>
	/// Twelve slices of 0.5235 cover 6.282 rad, so slot i owns the angles from i × 0.5235 up to (i
	/// + 1) × 0.5235.
	/// </summary>
	private const float DividerRads = 0.5235f;
	/// <summary>
	/// Half a slice is added to each slot's start so its symbol sits mid-slice; slot 3 sits at 3 ×
	/// 0.5235 + 0.2617 = 1.8322.
	/// </summary>
	private const float SymbolRads = 0.2617f; // the middle of the divider
	private const float LightRads = 0.1308f;
	private static readonly float SymbolDistance = 14.5f;
	/// <summary>
	/// GetWinSpotIndex subtracts Rotation from this value to find the slot under the pointer, and
	/// StopAtReward inverts that sum to choose its target.
	/// </summary>
	private const float WinningRotationPosition = 6.0202003f;
	private const float PegSizeRadians = 0.10470001f; // the pegs on the outside of the machine sit at 6 degree intervals
	/// <summary>
	/// StopAtReward adds a random angle from this range to its target, and GetWinSpotIndex adds the
	/// same WinRotationOffset back, so the offset cancels out of the slot lookup.
	/// </summary>
	private const float WinningRotationOffsetMin = 0.0655f;
	private const float WinningRotationOffsetMax = 0.4635f;
	private const float LightRadius = 21;
	private const float ArrowRotationSpeed = 0.01f;
	private const float MaxArrowRotation = 0.34906584f;
	/// <summary>
	/// When false, symbols are turned once and parented to WheelImage so they rotate with it, and
	/// payouts show as whole numbers; when true, the Rotation setter moves each symbol along its
	/// circle and payouts use CreditFormat.
	/// </summary>
	private static bool RotatingSymbols = false;
	/// <summary>
	/// Slot i holds WheelOrder[i]. Only credit types are listed, so StopAtReward logs an error and
	/// returns for any other type.
	/// </summary>
	private static WheelRewardType[] WheelOrder = new WheelRewardType[]{
		WheelRewardType.SmallCreditReward,
		WheelRewardType.HugeCreditReward,
		WheelRewardType.SmallCreditReward,
		WheelRewardType.VeryLargeCreditReward,
		WheelRewardType.VeryLargeCreditReward,
		WheelRewardType.SmallCreditReward,
		WheelRewardType.JumboCreditReward,
		WheelRewardType.VeryLargeCreditReward,
		WheelRewardType.HugeCreditReward,
		WheelRewardType.VeryLargeCreditReward,
		WheelRewardType.SmallCreditReward,
		WheelRewardType.HugeCreditReward,
	};

	public LobbyWheelSymbol SymbolPrefab;
	public tk2dSprite WheelLightPrefab;
	public GameObject SymbolHolder;
	public GameObject RimLightHolder;
	public tk2dSprite WheelImage;
	public tk2dSprite WheelRim;
	public tk2dUIItem SpinButton;
	public tk2dUIItem SpinAlternateButton;
	public tk2dSprite PrizeResultDisplay;
	public tk2dTextMesh SpinWheelAmountText;
	public tk2dTextMesh PrizeAmountText;
	public GameObject ArrowPointer;
	public tk2dUIItem BackToLobbyButton;
	public CreditView CreditView;
	public DooberEmitter CreditEmitter;
	public DooberEmitter DiamondEmitter;
	public WheelSound Sound;
	public GameObject CreditWinPrefab;
	public GameObject ExpWinPrefab;
	public GameObject BonusWinPrefab;
	public GameObject SpinWinPrefab;

	private enum SpinState {
		Idle,		// Nothing happening, waiting for the Start press
		Starting,	// The gentle ease into starting the spin mode
		Spinning,	// Actually spinning
		Ending,		// Known end state, slowing down to final position
	};

	[System.Serializable]
	public class WheelSound {
		public AudioClip PegHit;
		public AudioClip CreditReward;
		public AudioClip XPReward;
		public AudioClip ExtraSpinReward;
		public AudioClip BonusGame;
	}
	// Internal state
	private SpinState State { get; set; }
	/// <summary>
	/// Can sit several turns above TwoPI while the ending tween runs; only the setter's lower wrap
	/// bounds it.
	/// </summary>
	private float RotationInRadians;
	private List<LobbyWheelSymbol> Symbols { get; set; }
	private List<tk2dSprite> WheelLights { get; set; }
	private Dictionary<WheelRewardType, double> PayoutMap { get; set; }
	public float Speed { get; set; }
	private float ArrowRotationRads { get; set; }
	/// <summary>
	/// Old minus new rotation from the last Rotation set, so it is positive while the wheel moves
	/// forward.
	/// </summary>
	private float LastRotationDelta { get; set; }
	/// <summary>
	/// StartSpin resets this to zero, so the prize display during a spin reads the bare rotation.
	/// </summary>
	private float WinRotationOffset { get; set; }
	private float PegFloat { get; set; }
	private int PegIndex { get; set; }
	/// <summary>
	/// Starts at -1 so the first peg crossing always plays.
	/// </summary>
	private int LastPegIndex = -1;
	private float PegDecimal { get; set; }

	public Action<LobbyWheel> OnSpinClick { get; set; }

	private void Start() {
		// Without a prefab or holder the wheel stays unbuilt, and Symbols and WheelLights stay
		// null.
		if (SymbolPrefab == null || SymbolHolder == null) {
			return;
		}

		if (PrizeResultDisplay != null) {
			PrizeResultDisplay.gameObject.SetActive(false);
		}

		State = SpinState.Idle;
		Speed = MaxSpeed; // start at the MaxSpeed from the jump
		Symbols = new List<LobbyWheelSymbol>();
		for (int i = 0; i < NumSymbols; ++i) {
			LobbyWheelSymbol symbol = Instantiate(SymbolPrefab) as LobbyWheelSymbol;
			symbol.transform.parent = SymbolHolder.transform;
			symbol.OffsetRadians = i * DividerRads + SymbolRads;
			symbol.Index = i;
			symbol.Sprite.SetSprite(GetSpriteNameForReward(WheelOrder[i]));
			// PayoutMap is set only by UpdatePayouts, so amounts appear here only if that ran
			// before Start; otherwise the text stays hidden until UpdatePayouts shows it.
			if (PayoutMap != null && PayoutMap.ContainsKey(WheelOrder[i]) && WheelOrder[i] != WheelRewardType.PlusOneSpin) {
				if (RotatingSymbols) {
					symbol.Text.text = Util.CreditFormat(PayoutMap[WheelOrder[i]], true, false, Util.DecimalFormat.OptionalDecimals);					
				} else {
					symbol.Text.text = String.Format("{0:N0}", PayoutMap[WheelOrder[i]]);										
				}
			} else {
				symbol.Text.gameObject.SetActive(false);
			}
			symbol.transform.localPosition = GetPosition(symbol.OffsetRadians);
			if (!RotatingSymbols) {
				// The symbol is turned by its own angle and reparented after it is placed, so
				// later wheel rotations carry it along.
				symbol.transform.localRotation = Quaternion.AngleAxis(symbol.OffsetRadians * Mathf.Rad2Deg, Vector3.forward);
				symbol.transform.parent = WheelImage.transform;
			}
			Symbols.Add(symbol);
		}
		// build the lights around the edge
    
		WheelLights = new List<tk2dSprite>();
		// Four lights per slot gives 48 lights, 0.1308997 rad (TwoPI / 48) apart.
		for (int i = 0; i < NumSymbols * 4; i++) {

			WheelLights.Add(CreateWheelLight(i * 0.1308997f));

			// Indices 0 to 3 and 45 to 47 are deactivated, so seven lights never show, though
			// SetLight still swaps their sprites.
			if (i < 4 || i > 44) {
				WheelLights[WheelLights.Count-1].gameObject.SetActive(false);
			}
		}
		
		// Rotation is still zero here, so this shows the reward under the pointer at rest.
		SetPrizeDisplay(GetRewardAtCurrentPosition());

		// Subscribe the spin logic to the button's click event
		SpinButton.OnClick += SpinButton_OnClick;

		// Both buttons share one handler, so either one raises the same OnSpinClick.
		if (SpinAlternateButton != null) {
			SpinAlternateButton.OnClick += SpinButton_OnClick;					
		}
	}

	private void Update() {
		switch (State) {
			case SpinState.Spinning:
				// Going through the setter moves the wheel and records the delta; at Speed 4 and
				// 60 frames per second each step is about 0.067 rad.
				Rotation -= Speed * Time.deltaTime;
				SetPrizeDisplay(GetRewardAtCurrentPosition());
				break;
			case SpinState.Ending:
				// three pairs of lights, evenly spaced, following the wheel
				int[] onLights = new int[6];
				for (int i = 0; i < 3; i++) {
					// Each light index is the rotation's share of a turn times the light count,
					// with the three a third of a turn apart; Rotation = π gives 24, 40 and 56,
					// paired with 25, 41 and 57.
					int light = (int)((RotationInRadians + i * (TwoPI / 3)) / TwoPI * WheelLights.Count);
					onLights[i * 2] = light;
					onLights[i * 2 + 1] = light + 1;
				}
				// The modulo is needed because rotation runs turns above TwoPI while ending and
				// light + 1 can reach the count; 56 becomes 8.
				onLights = onLights.Select(i => i % WheelLights.Count).ToArray();
				UpdateLights(onLights);
				SetPrizeDisplay(GetRewardAtCurrentPosition());
				break;
			case SpinState.Starting:
				SetPrizeDisplay(GetRewardAtCurrentPosition());
				break;
			case SpinState.Idle:
				// Whole seconds alternate between 0 and 1, so the even and odd lights swap once a
				// second.
				int onoff = (int)Time.timeSinceLevelLoad % 2;	// casting to an int will slice off the decimal
				for (int i = 0; i < WheelLights.Count; i++) {
					if (i % 2 == onoff) {
						SetLight(i, true);
					} else {
						SetLight(i, false);
					}
				}
				break;
		}

		UpdateArrow();
	}

	private void UpdateArrow() {
		// no arrow when idle
		if (State == SpinState.Idle) {
			return;
		}

		// No forward movement this step means no peg can have been passed.
		if (LastRotationDelta <= 0) {
			return;
		}

		bool startArrowBounce = false;
		// The step is split into sub-steps no larger than PegSizeRadians, so a fast frame tests
		// several points; a delta of 0.25 gives ceil(2.39) = 3 sub-steps of about 0.083.
		int intervalMax = Mathf.CeilToInt(LastRotationDelta / PegSizeRadians);
		if (intervalMax < 1) {
			intervalMax = 1;
		}
		
		float interval = LastRotationDelta / intervalMax;
		for (int i = 0; i < intervalMax; i++) {
			// A fraction under 0.1 of a slice (0.05235 rad) past a slice boundary counts as
			// hitting a peg.
			PegFloat = (Rotation - (i * interval)) / DividerRads;
			PegIndex = (int)PegFloat;
			PegDecimal = PegFloat - PegIndex;
			if (PegDecimal < 0.1f) {
				startArrowBounce = true;
				break;
			}
		}

		if (startArrowBounce) {
			// The boundary may lie several turns up, so it is folded into 0 to 11 before being
			// compared with the last peg.
			PegIndex = PegIndex % NumSymbols;
			
			// Check to make sure we're not re-hitting the last peg because the arrow swung
			if (LastPegIndex == PegIndex) {
				return;
			}

			LastPegIndex = PegIndex;

			SlotsAudioManager.Instance.Play(Sound.PegHit, 1.0f, 0.0f, -1.0f);

			float maxTime = 0.05f;

			// Prevent it from ever going too fast
			if (LastRotationDelta < 0.03f) {
				// A delta of 0.01 gives 0.05 + 0.02 × 3 = 0.11 s, so a slower wheel gives a slower
				// tick.
				maxTime += (0.03f - LastRotationDelta) * 3f;
			}

			var seq = new Sequence();

			// HOTween finds ArrowRotation by name, so renaming that property breaks this tween.
			// The pointer swings out to MaxArrowRotation, then returns to zero over 0.1 s.
			seq.Append(HOTween.To(this, maxTime, new TweenParms().Prop("ArrowRotation", MaxArrowRotation).Ease(EaseType.Linear)));
			seq.Append(HOTween.To(this, 0.1f, new TweenParms().Prop("ArrowRotation", 0).Ease(EaseType.Linear)));

			seq.Play();
		}
	}

	public float ArrowRotation {
		get {
			return ArrowRotationRads;
		}
		set {
			ArrowRotationRads = value;
			ArrowPointer.transform.localRotation = Quaternion.AngleAxis(ArrowRotationRads * Mathf.Rad2Deg, Vector3.forward);
		}
	}

	public void UpdatePayouts(Dictionary<WheelRewardType, double> payoutMap) {
		// The map is kept even before any symbols exist, so Start can use it later.
		PayoutMap = payoutMap;

		// update already-created symbols
		if (Symbols == null || Symbols.Count <= 0) {
			return;
		}

		// Types missing from the map keep their current text and visibility, and PlusOneSpin never
		// gets text.
		for (int i = 0; i < WheelOrder.Length; i++) {
			if (payoutMap.ContainsKey(WheelOrder[i]) && WheelOrder[i] != WheelRewardType.PlusOneSpin) {
				if (RotatingSymbols) {
					Symbols[i].Text.text = Util.CreditFormat(PayoutMap[WheelOrder[i]], true, false, Util.DecimalFormat.OptionalDecimals);										
				} else {
					Symbols[i].Text.text = String.Format("{0:N0}", PayoutMap[WheelOrder[i]]);										
				}
				Symbols[i].Text.gameObject.SetActive(true);
			}
		}
	}

	public bool IsStarting {
		get { return State == SpinState.Starting; }
	}

	public bool IsIdle {
		get { return State == SpinState.Idle; }
	}

	public float Rotation {
		get { return RotationInRadians; }
		set {
			// The delta is taken before the wrap below, so crossing zero yields a small positive
			// delta: 0.05 to -0.02 gives 0.07, not almost a full turn.
			LastRotationDelta = RotationInRadians - value;
			RotationInRadians = value;
			// return to a positive value
			// (don't want to have any long drift off of the normal value)
			if (RotationInRadians <= 0) {
				// Only values at or below zero wrap; large values stay so the ending tween can run
				// through extra turns.
				RotationInRadians += TwoPI;
			}

			// rotate the wheel
			WheelImage.transform.localRotation = Quaternion.AngleAxis(RotationInRadians * Mathf.Rad2Deg, Vector3.forward);
			if (RotatingSymbols) {
				// move all symbols along the path
				for (int i = 0; i < Symbols.Count; i++) {
					Symbols[i].transform.localPosition = GetPosition(Symbols[i].OffsetRadians);
				}				
			}
		}
	}

	private void UpdateLights(int[] onLights) {
		bool isOn = false;
		for (int i = 0; i < WheelLights.Count; i++) {
			// A light is on exactly when its index is in onLights, so an empty array switches
			// every light off.
			isOn = (Array.IndexOf(onLights, i) >= 0);
			SetLight(i, isOn);
		}
	}

	private void SetLight(int index, bool on) {
		// Indices are folded by the light count, so callers may pass values past the end.
		index = index % WheelLights.Count;
		if (on) {
			WheelLights[index].SetSprite("RC_edge_light_on");
		} else {
			WheelLights[index].SetSprite("RC_edge_light_off");
		}
	}

	private void SpinButton_OnClick() {
		if (OnSpinClick != null) {
			OnSpinClick(this);
		}
	}

	private Vector3 GetPosition(float radianOffset) {
		// A point on a circle of radius SymbolDistance at the wheel angle plus the symbol's
		// offset, with z left at zero.
		return new Vector3(
							SymbolDistance * Mathf.Cos(RotationInRadians + radianOffset),
							SymbolDistance * Mathf.Sin(RotationInRadians + radianOffset));
	}

	private string GetSpriteNameForReward(WheelRewardType rewardType) {
		switch (rewardType) {
			case WheelRewardType.SmallCreditReward:
			case WheelRewardType.HugeCreditReward:
			case WheelRewardType.VeryLargeCreditReward:
			case WheelRewardType.JumboCreditReward:
				return "RC_coin_large";
			case WheelRewardType.BonusGame:
				return "RC_unlock_large";
			case WheelRewardType.HugeExpReward:
			case WheelRewardType.JumboExpReward:
				return "RC_Diamond_Large";
			case WheelRewardType.PlusOneSpin:
				return "RC_respin";
		}

		// Unlisted types get a null sprite name.
		return null;
	}

	private tk2dSprite CreateWheelLight(float radianOffset) {
		tk2dSprite sprite = Instantiate(WheelLightPrefab) as tk2dSprite;
		sprite.transform.parent = RimLightHolder.transform;
		sprite.transform.localPosition = new Vector3(
			LightRadius * Mathf.Cos(radianOffset),
			LightRadius * Mathf.Sin(radianOffset),
			-0.1f	// Closer to us
			);

		return sprite;
	}
	
	public void StartSpin() {
		State = SpinState.Starting;

		// setup the rotation offset for the next spin
		WinRotationOffset = 0;

		// first go around will be at MaxSpeed

		float travelTime = HalfPI / (Speed / Mathf.PI);
		// The start tween moves a quarter turn forward in π² / (2 × Speed) seconds, about 1.23 s
		// at Speed 4, so the target is a quarter turn below the current rotation.
		float adjusted = RotationInRadians - HalfPI;
		// One turn is added first when the target would go negative, which keeps the visible
		// angle: rotation 1.0 becomes 7.283, with a target of 5.712.
		if (adjusted < 0) {
			// add one circle to the rotation
			RotationInRadians += TwoPI;
			adjusted = RotationInRadians - HalfPI;
		}
		// Tweens the Rotation property by name through its setter; EaseInBack dips back before
		// moving, and only completion switches to Spinning.
		HOTween.To(this, travelTime, new TweenParms().Prop("Rotation", adjusted).Ease(EaseType.EaseInBack).OnComplete(t => State = SpinState.Spinning));
		// turn off the lights before we start
		UpdateLights(new int[]{});

		if (PrizeResultDisplay != null) {
			PrizeResultDisplay.gameObject.SetActive(false);
		}
	}

	public void StopAtReward(WheelRewardType rewardType) {
		// based on requested reward, tell the wheel cards where to stop, then spin for a min & animate down to that position
		int[] indexes = Enumerable.Range(0, WheelOrder.Count()).Where(i => WheelOrder[i] == rewardType).ToArray();
		if (indexes.Count() == 0) {
			Debug.LogError("Reward type " + rewardType + " not found on the wheel.");
			return;
		}
		int winRewardIndex = UnityEngine.Random.Range(0, indexes.Count());
		int winSlotIndex = indexes[winRewardIndex];
		// Indexes Symbols by slot, so Start must already have built them.
		float newRotation = Symbols[winSlotIndex].OffsetRadians;

		// adjust this based on how far we traveled last rotation
		newRotation = WinningRotationPosition - newRotation;

		// add a random offset for now 
		WinRotationOffset = UnityEngine.Random.Range(WinningRotationOffsetMin, WinningRotationOffsetMax);
		// For slot 1 and an offset of 0.2, 6.0202 - 0.7852 + 0.2 = 5.435; GetWinSpotIndex then
		// computes 6.0202 - 5.435 + 0.2 = 0.7852, which falls in slot 1's slice.
		newRotation += WinRotationOffset;
		// don't allow a value less than 0, because it would invert the apparent win position
		if (newRotation < 0) {
			newRotation += TwoPI;
		}

		// From here Update runs the chasing lights and the prize display follows the wheel down.
		State = SpinState.Ending;
		// first, add another 2 circles 
		RotationInRadians += TwoPI * 2;
		// then adjust until it is at a larger value
		while (RotationInRadians < newRotation) {
			// Whole turns go straight into the field, bypassing the setter, so the visible angle
			// is unchanged while the tween's distance grows.
			RotationInRadians += TwoPI;
		}
		// this is the ending spin, go toward the end with accumulated speed
		float travelTime = RotationInRadians / (Speed / HalfPI);
		// The duration uses the whole raised rotation, not the distance travelled: π × Rotation /
		// (2 × Speed), so 15 rad at Speed 4 gives about 5.9 s. EaseOutQuad slows the wheel into
		// the target.
		HOTween.To(this, travelTime, new TweenParms().Prop("Rotation", newRotation).Ease(EaseType.EaseOutQuad).OnComplete(t => { 
			// Setting Idle stops the arrow ticks and the ending lights. The prefab and sound for
			// the reward's group then play at CreditEmitter's position.
			State = SpinState.Idle;

			if (IsCreditReward(rewardType) && CreditEmitter != null) {
				GameObject.Instantiate(CreditWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
				SlotsAudioManager.Instance.Play(Sound.CreditReward, 1.0f, 0.0f, -1.0f);
			} else if (IsXPReward(rewardType) && DiamondEmitter != null) {
				GameObject.Instantiate(ExpWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
				SlotsAudioManager.Instance.Play(Sound.XPReward, 1.0f, 0.0f, -1.0f);
			} else if (rewardType == WheelRewardType.PlusOneSpin) {
				GameObject.Instantiate(SpinWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
				SlotsAudioManager.Instance.Play(Sound.ExtraSpinReward, 1.0f, 0.0f, -1.0f);
			} else if (rewardType == WheelRewardType.BonusGame) {
				GameObject.Instantiate(BonusWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
				SlotsAudioManager.Instance.Play(Sound.BonusGame, 1.0f, 0.0f, -1.0f);
			}
			
			// The final display uses the requested type directly rather than reading the wheel
			// position.
			SetPrizeDisplay(rewardType);

		}));
	}

	private void SetPrizeDisplay(WheelRewardType rewardType) {
		if (PrizeResultDisplay == null) {
			return;
		}
		
		// While spinning this runs every frame, so the display tracks whichever slot is under the
		// pointer.
		PrizeResultDisplay.SetSprite(GetSpriteNameForReward(rewardType));
		PrizeResultDisplay.gameObject.SetActive(true);

		// Without a payout entry, the amount text keeps what it showed before.
		if (PrizeAmountText != null && PayoutMap != null && PayoutMap.ContainsKey(rewardType)) {
			PrizeAmountText.text = Util.CreditFormat(PayoutMap[rewardType], true, false, Util.DecimalFormat.OptionalDecimals);
		}
	}

	private bool IsCreditReward(WheelRewardType rewardType) {
		switch (rewardType) {
			case WheelRewardType.SmallCreditReward:
			case WheelRewardType.HugeCreditReward:
			case WheelRewardType.VeryLargeCreditReward:
			case WheelRewardType.JumboCreditReward:
				return true;
		}

		return false;
	}

	private bool IsXPReward(WheelRewardType rewardType) {
		if (rewardType == WheelRewardType.HugeExpReward || rewardType == WheelRewardType.JumboExpReward) {
			return true;
		}
		return false;
	}

	private WheelRewardType GetRewardAtCurrentPosition() {
		return WheelOrder[GetWinSpotIndex()];
	}

	private int GetWinSpotIndex() {
		float rotationRads = WinningRotationPosition - Rotation;	// how much the wheel has rotated (adjusted for start position)
		rotationRads += WinRotationOffset; // adjust for the random start offset earlier (starting inside of a wheel offset position)
		// Only negative values wrap; a result at or above 12 × 0.5235 = 6.282 matches no slice and
		// falls back to slot 0.
		while (rotationRads < 0) {
			rotationRads += TwoPI;
		}
		
		float minSlice = 0;
		float maxSlice = 0;
		for (int i = 0; i < NumSymbols; i++) {
			minSlice = i * DividerRads;
			maxSlice = (i + 1) * DividerRads;
			if (rotationRads >= minSlice && rotationRads < maxSlice) {
				return i;
			}
		}

		return 0;
	}

	public void SetWheelSpinCount(double amount) {
		if (SpinWheelAmountText != null) {
			SpinWheelAmountText.text = amount.ToString();
		}
	}
}
