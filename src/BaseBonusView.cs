using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The screen of a bonus game. It builds the bonus machine of the machine being played and the
/// BonusStateMachine that runs it; the bonus states drive the screen, which raises the player's picks and,
/// once the game's win is shown, OnComplete (on CollectButton or after CollectTime seconds).
/// Buttons and texts missing from the prefab are made as children named after their fields.
/// </summary>
public abstract class BaseBonusView : ScreenBehavior, IBonusView
{
	/// <summary>Resources folder of the bonus screens, "&lt;Type&gt;BonusView" for each bonus type.</summary>
	public const string PrefabFolder = "BonusViews/";

	public tk2dTextMesh TitleText;
	public tk2dTextMesh MessageText;
	public tk2dUIItem CollectButton;
	public float RevealTime = 1.0f;
	public float CollectTime = 5.0f;

	public event Action OnComplete;

	private bool collecting;
	private List<Coroutine> pending = new List<Coroutine>();

	/// <summary>The bonus machine the screen's state machine runs.</summary>
	protected BonusMachine Machine
	{
		get
		{
			BonusStateMachine sm = StateMachine as BonusStateMachine;
			return sm != null ? sm.Machine : null;
		}
	}

	/// <summary>What the bonus game has paid so far, as its states count it.</summary>
	protected double TotalWinnings
	{
		get
		{
			BonusStateMachine sm = StateMachine as BonusStateMachine;
			return sm != null ? sm.TotalWinnings : 0;
		}
	}

	protected abstract string Title { get; }

	/// <summary>Whether the machine is built from the bonus of the slot machine's config.</summary>
	protected virtual bool NeedsSlotConfig
	{
		get { return true; }
	}

	/// <summary>The bonus machine for the slot machine's config (null when the screen needs none).</summary>
	protected abstract BonusMachine CreateMachine(SlotConfig slot);

	/// <summary>
	/// Gives the game the bonus screen of its machine's bonus and the double-or-nothing screen where the scene
	/// left blank ones, in their place among its screens.
	/// </summary>
	public static void CreateBonusScreens(GameLogic game)
	{
		if (game == null)
		{
			return;
		}

		if (!(game.DoubleOrNothing is DoubleOrNothingView))
		{
			ScreenBehavior view = Load(game, game.DoubleOrNothing, "DoubleOrNothingView");
			if (view != null)
			{
				game.DoubleOrNothing = view;
			}
		}

		if (!(game.Bonus is IBonusView))
		{
			SlotConfig slot = SlotConfigOf(game);
			if (slot == null)
			{
				Debug.LogWarning("No slot machine config yet: no bonus screen made");
				return;
			}
			BonusBaseConfig bonus = slot.Bonus;
			if (bonus != null && !string.IsNullOrEmpty(bonus.Type))
			{
				ScreenBehavior view = Load(game, game.Bonus, bonus.Type + "BonusView");
				if (view != null)
				{
					game.Bonus = view;
					if (!(game.Progressive is IBonusView))
					{
						game.Progressive = view;
					}
				}
			}
		}
	}

	private static ScreenBehavior Load(GameLogic game, ScreenBehavior blank, string viewName)
	{
		ScreenBehavior prefab = Resources.Load<ScreenBehavior>(PrefabFolder + viewName);
		if (prefab == null)
		{
			Debug.LogError("No bonus screen " + viewName);
			return null;
		}

		ScreenBehavior view = (ScreenBehavior)Instantiate(prefab);
		view.name = viewName;

		List<ScreenBehavior> screens = new List<ScreenBehavior>(game.Screens ?? new ScreenBehavior[0]);
		int index = blank != null ? screens.IndexOf(blank) : -1;
		if (index >= 0)
		{
			screens[index] = view;
		}
		else
		{
			screens.Add(view);
		}
		game.Screens = screens.ToArray();

		if (blank != null && blank.gameObject != game.gameObject)
		{
			blank.gameObject.SetActive(false);
		}
		game.ToggleVisibility(view, false);
		return view;
	}

	protected virtual void Awake()
	{
		if (string.IsNullOrEmpty(ScreenType))
		{
			ScreenType = "Bonus";
		}
		TitleText = MakeText(TitleText, "TitleText");
		MessageText = MakeText(MessageText, "MessageText");
		CollectButton = MakeButton(CollectButton, "CollectButton", "Collect", CollectButton_OnClick);
		SetText(TitleText, Title);
		Show(CollectButton, false);
	}

	protected virtual void OnEnable()
	{
		EnsureStateMachine();
	}

	/// <summary>Makes the screen ready for a new game (the game calls it whenever it shows or hides the screen).</summary>
	public virtual void Reset()
	{
		StopPending();
		collecting = false;
		SetText(MessageText, string.Empty);
		Show(CollectButton, false);
		EnsureStateMachine();
	}

	private void EnsureStateMachine()
	{
		if (StateMachine != null || UserManager.Instance == null || UserManager.Instance.User == null)
		{
			return;
		}

		GameLogic game = (GameLogic)FindObjectOfType(typeof(GameLogic));
		if (game == null)
		{
			return;
		}

		SlotConfig slot = SlotConfigOf(game);
		if (slot == null && NeedsSlotConfig)
		{
			return;
		}

		StateMachine = new BonusStateMachine(CreateMachine(slot), UserManager.Instance.User, this, game);
	}

	/// <summary>The config of the machine being played: the main slot's, else the primary or current one.</summary>
	protected static SlotConfig SlotConfigOf(GameLogic game)
	{
		SlotMachineView main = game.MainSlot as SlotMachineView;
		if (main != null && main.Config != null)
		{
			return main.Config;
		}
		if (game.CurrentPrimarySlotConfig != null)
		{
			return game.CurrentPrimarySlotConfig;
		}
		ISlotMachine current = game.Screens != null ? game.CurrentSlotMachine : null;
		return current != null ? current.Config : null;
	}

	/// <summary>
	/// The bonus of the slot machine's config (its progressive bonus on a Progressive screen), or a bonus of the
	/// game's own prizes when it has none.
	/// </summary>
	protected BonusBaseConfig BonusOf(SlotConfig slot)
	{
		BonusBaseConfig bonus = slot == null ? null : ScreenType == "Progressive" ? slot.ProgressiveBonus : slot.Bonus;
		if (bonus != null)
		{
			return bonus;
		}
		return new BonusBaseConfig { Name = slot != null ? slot.Name : string.Empty };
	}

	#region Ending

	/// <summary>Shows the game's win; the game completes on CollectButton or after CollectTime seconds.</summary>
	protected void ShowWin(string message)
	{
		collecting = true;
		SetText(MessageText, message);
		Show(CollectButton, true);
		After(CollectTime, Complete);
	}

	protected void ShowWin(double amount)
	{
		ShowWin(amount > 0 ? "You won " + Util.CreditFormat(amount) + "!" : "Better luck next time!");
	}

	private void CollectButton_OnClick()
	{
		Complete();
	}

	private void Complete()
	{
		if (!collecting)
		{
			return;
		}
		collecting = false;
		StopPending();
		Show(CollectButton, false);
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	#endregion

	#region Helpers

	/// <summary>Runs the action after some seconds (at once while the screen is hidden).</summary>
	protected void After(float seconds, Action action)
	{
		if (!gameObject.activeInHierarchy)
		{
			action();
			return;
		}
		RunPending(WaitThen(seconds, action));
	}

	private IEnumerator WaitThen(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	/// <summary>Runs a coroutine that Reset and the game's end stop.</summary>
	protected void RunPending(IEnumerator routine)
	{
		Coroutine started = StartCoroutine(routine);
		if (started != null)
		{
			pending.Add(started);
		}
	}

	protected void StopPending()
	{
		foreach (Coroutine routine in pending)
		{
			StopCoroutine(routine);
		}
		pending.Clear();
	}

	protected GameObject Child(Transform parent, string childName)
	{
		Transform found = parent.Find(childName);
		if (found != null)
		{
			return found.gameObject;
		}
		GameObject go = new GameObject(childName);
		go.transform.SetParent(parent, false);
		return go;
	}

	protected tk2dTextMesh MakeText(tk2dTextMesh mesh, string childName)
	{
		return MakeText(mesh, transform, childName);
	}

	protected tk2dTextMesh MakeText(tk2dTextMesh mesh, Transform parent, string childName)
	{
		if (mesh != null)
		{
			return mesh;
		}
		GameObject go = Child(parent, childName);
		mesh = go.GetComponent<tk2dTextMesh>();
		if (mesh == null)
		{
			mesh = go.AddComponent<tk2dTextMesh>();
		}
		return mesh;
	}

	protected tk2dUIItem MakeButton(tk2dUIItem item, string childName, string label, Action onClick)
	{
		return MakeButton(item, transform, childName, label, onClick);
	}

	/// <summary>The button (made when missing), labelled unless its prefab labels it, calling onClick.</summary>
	protected tk2dUIItem MakeButton(tk2dUIItem item, Transform parent, string childName, string label, Action onClick)
	{
		if (item == null)
		{
			GameObject go = Child(parent, childName);
			item = go.GetComponent<tk2dUIItem>();
			if (item == null)
			{
				item = go.AddComponent<tk2dUIItem>();
			}
		}
		tk2dTextMesh text = item.GetComponent<tk2dTextMesh>();
		if (text == null)
		{
			text = item.gameObject.AddComponent<tk2dTextMesh>();
		}
		if (string.IsNullOrEmpty(text.text))
		{
			text.text = label;
		}
		if (onClick != null)
		{
			item.OnClick += onClick;
		}
		return item;
	}

	protected static void SetText(tk2dTextMesh mesh, string text)
	{
		if (mesh != null)
		{
			mesh.text = text ?? string.Empty;
			mesh.Commit();
		}
	}

	protected static void SetLabel(tk2dUIItem item, string text)
	{
		if (item != null)
		{
			SetText(item.GetComponent<tk2dTextMesh>(), text);
		}
	}

	protected static void Show(Component component, bool visible)
	{
		if (component != null)
		{
			component.gameObject.SetActive(visible);
		}
	}

	/// <summary>A button the player can press, or one he can't.</summary>
	protected static void Enable(tk2dUIItem item, bool enabled)
	{
		if (item != null)
		{
			item.enabled = enabled;
		}
	}

	/// <summary>How a prize reads: credits as a number, a jackpot by name, other resources with their name.</summary>
	protected static string PrizeText(Resource prize)
	{
		if (prize == null)
		{
			return string.Empty;
		}
		if (prize.Name == Resource.CreditsType)
		{
			return Util.CreditFormat(prize.Count);
		}
		if (prize.Name.EndsWith("Jackpot"))
		{
			return prize.Name.Substring(0, prize.Name.Length - "Jackpot".Length).ToUpper() + " JACKPOT";
		}
		return prize.Count + " " + prize.Name;
	}

	#endregion

	#region Wheels

	/// <summary>The wheel (made when missing) with the parts and motion a blank one lacks.</summary>
	protected SpinningWheel MakeWheel(SpinningWheel wheel, string childName)
	{
		if (wheel == null)
		{
			GameObject go = Child(transform, childName);
			wheel = go.GetComponent<SpinningWheel>();
			if (wheel == null)
			{
				wheel = go.AddComponent<SpinningWheel>();
			}
		}
		if (wheel.WheelSprite == null)
		{
			wheel.WheelSprite = Child(wheel.transform, "WheelSprite").AddComponent<tk2dSprite>();
		}
		if (wheel.TextLayer == null)
		{
			wheel.TextLayer = Child(wheel.transform, "TextLayer");
		}
		if (wheel.WheelTextFont == null)
		{
			wheel.WheelTextFont = Child(wheel.transform, "WheelTextFont").AddComponent<tk2dFont>();
		}
		if (wheel.MaxSpeed <= 0 || wheel.Acceleration <= 0 || wheel.Deceleration <= 0)
		{
			wheel.Acceleration = 0.02f;
			wheel.Deceleration = 0.01f;
			wheel.MaxSpeed = 0.4f;
			wheel.MaxDuration = 3.0f;
		}
		if (wheel.Direction == 0)
		{
			wheel.Direction = 1;
		}
		if (wheel.FontScale <= 0)
		{
			wheel.FontScale = 1.0f;
		}
		return wheel;
	}

	/// <summary>Puts the labels on the wheel's slices ("Slice1".."SliceN").</summary>
	protected static void FillWheel(SpinningWheel wheel, List<string> labels)
	{
		Transform layer = wheel.TextLayer.transform;
		for (int i = layer.childCount - 1; i >= 0; i--)
		{
			GameObject old = layer.GetChild(i).gameObject;
			old.SetActive(false);
			old.transform.SetParent(null);
			Destroy(old);
		}
		wheel.ResetWheel();

		List<SpinningWheelSlice> slices = new List<SpinningWheelSlice>();
		foreach (string label in labels)
		{
			slices.Add(new SpinningWheelSlice { Text = string.IsNullOrEmpty(label) ? " " : label });
		}
		wheel.PopulateWheel(slices);
		for (int i = 0; i < wheel.GetWheelTextCount(); i++)
		{
			wheel.GetWheelTextMesh(i).gameObject.name = "Slice" + (i + 1);
		}
	}

	/// <summary>Spins the wheels to their stops and calls done once they have all stopped.</summary>
	protected void SpinWheels(List<SpinningWheel> wheels, List<int> stops, Action done)
	{
		if (!gameObject.activeInHierarchy)
		{
			done();
			return;
		}
		RunPending(Spinning(wheels, stops, done));
	}

	private IEnumerator Spinning(List<SpinningWheel> wheels, List<int> stops, Action done)
	{
		float limit = 0;
		for (int i = 0; i < wheels.Count && i < stops.Count; i++)
		{
			if (stops[i] >= 0 && stops[i] < wheels[i].GetWheelTextCount())
			{
				wheels[i].SpinWheel(stops[i]);
				limit = Math.Max(limit, wheels[i].MaxDuration + 2.0f);
			}
		}

		float waited = 0;
		while (waited < limit && wheels.Exists(w => w.IsWheelSpinning()))
		{
			yield return null;
			waited += Time.deltaTime;
		}
		done();
	}

	#endregion
}
