/*
 * Lays out one lobby page as a grid of CellsOnX by CellsOnY cells, built from a LobbyLayoutConfig.
 * There are three pools of card objects: one single card per cell, one tall card per column and
 * three big cards. All three pools are created once, and each column then shows only the pool that
 * matches its size. Populate walks the columns, resolves the machine name in each cell to a
 * bundle, and passes the result to SetCard. SetCard toggles the pools, fills the visible cards
 * with their lock state and click handler, and records them in EnabledCards, which ShineRandom
 * cycles through.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Engine;

public class LobbyPage : MonoBehaviour
{
	public float SingleCardWidth, SingleCardHeight;
	public Transform CardParent;
	public LobbyCard SingleCardPrefab;
	public LobbyCard TallCardPrefab;
	public LobbyCard BigCardPrefab;

	public Action<LobbyCard> OnCardClick { get; set; }
	protected Engine.LobbyLayoutConfig Config { get; set; }
	protected LobbyCard[] Cards1x1 { get; set; }
	protected LobbyCard[] Cards1x2 { get; set; }
	protected LobbyCard[] Cards2x2 { get; set; }
	/// <summary>
	/// EnabledCards holds the card shown in each cell, indexed by column + row * CellsOnX, or null
	/// where no card was set up. ShineRandom reads only this array.
	/// </summary>
	protected LobbyCard[] EnabledCards = new LobbyCard[Engine.LobbyLayoutConfig.CellCount];
	protected int NextShineCardIndex { get; set; }

	void Start()
	{
		// The first cell to shine is chosen at random, so pages do not all start shining on the
		// same cell.
		NextShineCardIndex = UnityEngine.Random.Range(0, Engine.LobbyLayoutConfig.CellCount);
	}

	public void ShineRandom()
	{
		if(EnabledCards == null){
			return;
		}

		// Each call steps the index by 811 modulo the cell count and skips cells without a card.
		// With 8 cells, 811 mod 8 is 3, so index 2 moves to 5.
		NextShineCardIndex = (NextShineCardIndex + 811) % Engine.LobbyLayoutConfig.CellCount;
		if(EnabledCards[NextShineCardIndex] != null)
		{
			EnabledCards[NextShineCardIndex].Shine();
		}
	}

	public virtual void Populate(Engine.LobbyLayoutConfig layoutConfig)
	{
		// The config is stored before any lookups, because GetMachine reads it. The card pools are
		// created on the first call and reused after that.
		Config = layoutConfig;
		TryBuildCards();
		int x = 0;
		while (x < Engine.LobbyLayoutConfig.CellsOnX)
		{
			CardSize cardSize = Config.GetSizeForColumn(x);
			List<BundleDescription> allBundles = UserManager.Instance.User.LastBundleConfig.Bundles;
			List<BundleDescription> columnBundles = new List<BundleDescription>();
			for (int y = 0; y < Engine.LobbyLayoutConfig.CellsOnY; y++)
			{
				string machineName = Config.GetMachine(x, y);
				// an empty cell or a missing bundle keeps its row, so the rows below keep theirs
				if (string.IsNullOrEmpty(machineName))
				{
					columnBundles.Add(null);
					continue;
				}

				// Bundles are matched by exact name, and if names repeat, the first one wins.
				BundleDescription bundle = allBundles.FirstOrDefault(b => b.Name == machineName);
				if (bundle == null)
				{
					Debug.LogError("Couldnt find bundle for name: " + machineName);
					columnBundles.Add(null);
				}
				else
				{
					columnBundles.Add(bundle);
				}
			}

			SetCard(x, cardSize, columnBundles.ToArray());

			// A big card spans two columns, so the next one is hidden
			if (cardSize == CardSize.Big)
			{
				// The hidden column gets no bundles, so SetCard deactivates all three pools in its
				// cells and clears their EnabledCards slots.
				SetCard(x + 1, CardSize.Hidden, null);
				x += 2;
			}
			else
			{
				x++;
			}
		}
	}

	/// <summary>
	/// Runs only once, guarded by Cards1x1. Later Populate calls reuse the same objects instead of
	/// spawning new ones.
	/// </summary>
	void TryBuildCards()
	{
		if (Cards1x1 != null)
		{
			// Cards already exist
			return;
		}
		
		float halfWidth = SingleCardWidth / 2f;
		float halfHeight = SingleCardHeight / 2f;

		Cards1x1 = new LobbyCard[Engine.LobbyLayoutConfig.CellCount];
		for(int i = 0; i < Engine.LobbyLayoutConfig.CellCount; i++)
		{
			int column = i % Engine.LobbyLayoutConfig.CellsOnX;
			int row = i / Engine.LobbyLayoutConfig.CellsOnX;

			LobbyCard upgradeCard = (LobbyCard)Instantiate(SingleCardPrefab);
			upgradeCard.transform.parent = CardParent;
			// Rows grow downward: a cell's position is column * width across and -row * height
			// down.
			upgradeCard.transform.localPosition = new Vector3(column * SingleCardWidth, row * -SingleCardHeight);
			Cards1x1[i] = upgradeCard;
		}

		Cards1x2 = new LobbyCard[Engine.LobbyLayoutConfig.CellsOnX];
		for(int i = 0; i < Engine.LobbyLayoutConfig.CellsOnX; i++)
		{
			var card = (LobbyCard)Instantiate(TallCardPrefab);
			card.transform.parent = CardParent;
			// Tall cards sit half a card height down, centred across the two rows they cover.
			card.transform.localPosition = new Vector3(i * SingleCardWidth, -halfHeight);
			Cards1x2[i] = card;
		}

		Cards2x2 = new LobbyCard[3];
		for(int i = 0; i < 3; i++)
		{
			var card = (LobbyCard)Instantiate(BigCardPrefab);
			card.transform.parent = CardParent;
			// Big cards are offset half a width right and half a height down, centred on the
			// two-by-two block that starts at column i.
			card.transform.localPosition = new Vector3(i * SingleCardWidth + halfWidth, -halfHeight);
			Cards2x2[i] = card;
		}
	}

	CardSize GetSizeForColumn(int column)
	{
		string machine1 = Config.GetMachine(column, 0);
		string machine2 = Config.GetMachine(column + 1, 0);
		string machine3 = Config.GetMachine(column, 1);

		if (string.IsNullOrEmpty(machine1))
		{
			return CardSize.Hidden;
		}

		if (machine1 == machine2 && machine1 == machine3)
		{
			return CardSize.Big;
		}
		else if (machine1 == machine3 && machine1 != LobbyCard.ComingSoonCard)
		{
			return CardSize.Half;
		}
		else
		{
			return CardSize.Single;
		}
	}

	void SetCard(int column, CardSize size, BundleDescription[] bundles)
	{
		// Hidden matches no case and keeps the empty array, so the column's cards are switched off
		// and none is filled.
		LobbyCard[] activeCardGroup = new LobbyCard[0];
		switch(size)
		{
		case CardSize.Single: activeCardGroup = Cards1x1; break;
		case CardSize.Half: activeCardGroup = Cards1x2; break;
		case CardSize.Big: activeCardGroup = Cards2x2; break;
		}

		// All cards count as externally unlocked when the active unlock modifier lists "All".
		// Otherwise only the bundles it names by exact match are unlocked.
		UnlockMachinesModifier unlockModifier = Modifier.GetActive<UnlockMachinesModifier>();

		// Check if we're in 'All Unlocked' mode for content creation philes
		bool allUnlocked = (unlockModifier != null && unlockModifier.Machines.IndexOf("All") != -1);

		// Show/Hide required cards
		for(int row = 0; row < Engine.LobbyLayoutConfig.CellsOnY; ++row)
		{
			int index = column + row * Engine.LobbyLayoutConfig.CellsOnX;
			// a cell hidden or shown by another card size no longer holds the card it had
			EnabledCards[index] = null;

			// Enable cards which we wish to use
			if (index < Cards1x1.Length)
			{
				Cards1x1[index].gameObject.SetActive(size == CardSize.Single);
			}
			if (index < Cards1x2.Length)
			{
				Cards1x2[index].gameObject.SetActive(size == CardSize.Half);
			}
			// Tall and big pools are indexed by the same cell index, so they are reached only from
			// row 0 and, for big cards, only in columns 0 to 2. Lower rows of a tall or big column
			// keep null in EnabledCards.
			if (index < Cards2x2.Length)
			{
				Cards2x2[index].gameObject.SetActive(size == CardSize.Big);
			}

			// Setup one of the enabled cards for displaying the bundle
			if (activeCardGroup != null && bundles != null && index < activeCardGroup.Length)
			{
				BundleDescription bundle = null;
				if (row >= 0 && row < bundles.Length)
				{
					bundle = bundles[row];
				}

				// Check whether the card should be 'unlocked' or not
				// This is based either on the fetched modifier or if the machine name provided is unlocked
				bool isLockedExternally = (allUnlocked || (unlockModifier != null && bundle != null && unlockModifier.Machines.IndexOf(bundle.Name) != -1));

				// isLockedExternally is true when the modifier unlocks this bundle, or all
				// bundles. A null bundle is still passed on, so the card can show an empty cell.
				activeCardGroup[index].Populate(bundle, isLockedExternally);
				// The handler is assigned rather than added to, and it ignores the clicked bundle,
				// passing the card itself to OnCardClick. index is declared inside the loop, so
				// each handler keeps its own cell.
				activeCardGroup[index].OnClick = delegate(BundleDescription clickedBundle)
				{
					if (OnCardClick != null)
					{
						OnCardClick(activeCardGroup[index]);
					}
				};

				EnabledCards[column + row * Engine.LobbyLayoutConfig.CellsOnX] = activeCardGroup[index];
			}
		}
	}
}
