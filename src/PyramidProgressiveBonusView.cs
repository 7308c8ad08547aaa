/*
 * Runs a pyramid pick bonus. InitWinnings copies two queues: results for picks and results for
 * unpicked tiles. It builds the rows bottom to top, labels the top row JACKPOT and enables only
 * the bottom row. Each click on a current-row tile takes the next result, whichever tile was
 * picked, shows it there and fills the row's other tiles from the second queue. An UP result opens
 * the next row; anything else ends the game and, after RevealTime, shows the win.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The pyramid progressive: the player picks a tile in each row ("Row1Tile1".., row 1 at the bottom);
/// an UP tile opens the row above, credits end the game and the top row holds the jackpots.
/// </summary>
public class PyramidProgressiveBonusView : BaseBonusView, IProgressiveBonusView
{
	public List<tk2dUIItem> Tiles;

	private Queue<Resource> winnings = new Queue<Resource>();
	private Queue<Resource> others = new Queue<Resource>();
	private List<List<tk2dUIItem>> rows = new List<List<tk2dUIItem>>();
	private int row;
	private bool picking;
	private double credits;

	protected override string Title
	{
		get { return "PYRAMID PROGRESSIVE"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new PyramidProgressiveMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		if (Tiles == null)
		{
			Tiles = new List<tk2dUIItem>();
		}
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		winnings.Clear();
		others.Clear();
		row = 0;
		picking = false;
		if (Tiles != null)
		{
			foreach (tk2dUIItem tile in Tiles)
			{
				Show(tile, false);
			}
		}
	}

	public void InitWinnings(Queue<Resource> winnings, Queue<Resource> resultOrder)
	{
		this.winnings = new Queue<Resource>(winnings);
		others = new Queue<Resource>(resultOrder);
		row = 0;
		picking = true;
		credits = 0;

		PyramidProgressiveMachine machine = Machine as PyramidProgressiveMachine;
		// Without a PyramidProgressiveMachine, the row count falls back to the number of winnings
		// and each row gets 3 tiles.
		int rowCount = machine != null ? machine.RowCount : this.winnings.Count;
		rows.Clear();
		foreach (tk2dUIItem tile in Tiles)
		{
			Show(tile, false);
		}

		for (int r = 0; r < rowCount; r++)
		{
			int tiles = machine != null ? machine.TilesInRow(r) : 3;
			List<tk2dUIItem> rowTiles = new List<tk2dUIItem>();
			for (int t = 0; t < tiles; t++)
			{
				string tileName = "Row" + (r + 1) + "Tile" + (t + 1);
				// Tiles are found by name, e.g. Row2Tile3; only missing ones are created, and they
				// are kept in Tiles so later games reuse them.
				tk2dUIItem tile = Tiles.Find(item => item != null && item.name == tileName);
				if (tile == null)
				{
					tk2dUIItem created = null;
					// The lambda captures created, which holds the new button by the time it is
					// clicked.
					created = MakeButton(null, tileName, "?", () => Tile_OnClick(created));
					tile = created;
					Tiles.Add(tile);
				}
				rowTiles.Add(tile);
				Show(tile, true);
				SetLabel(tile, r == rowCount - 1 ? "JACKPOT" : "?");
				Enable(tile, r == 0);
			}
			rows.Add(rowTiles);
		}

		SetText(MessageText, "Pick a tile to climb the pyramid!");
	}

	private void Tile_OnClick(tk2dUIItem tile)
	{
		// Ignores clicks after the game has ended, on tiles outside the current row, or once no
		// result is left.
		if (!picking || row >= rows.Count || !rows[row].Contains(tile) || winnings.Count == 0)
		{
			return;
		}

		Resource prize = winnings.Dequeue();
		if (prize.Name == Resource.CreditsType)
		{
			credits += prize.Count;
		}
		foreach (tk2dUIItem other in rows[row])
		{
			Enable(other, false);
		}
		SetLabel(tile, TileText(prize));

		foreach (tk2dUIItem other in rows[row])
		{
			if (other != tile)
			{
				SetLabel(other, others.Count > 0 ? "(" + TileText(others.Dequeue()) + ")" : string.Empty);
			}
		}

		// Climbs only when another result is queued and a row exists above; an UP in the top row
		// or on the last result ends the game like any other prize.
		if (prize.Name == PyramidProgressiveMachine.MoveUpResource && winnings.Count > 0 && row + 1 < rows.Count)
		{
			row++;
			foreach (tk2dUIItem next in rows[row])
			{
				Enable(next, true);
			}
			SetText(MessageText, "Up you go! Pick a tile in row " + (row + 1) + ".");
			return;
		}

		picking = false;
		// A jackpot result is recognised by a name ending in "Jackpot"; its name leads the win
		// message.
		if (prize.Name.EndsWith("Jackpot"))
		{
			SetText(MessageText, PrizeText(prize) + "!");
			After(RevealTime, () => ShowWin(PrizeText(prize) + "! You won " + Util.CreditFormat(Won) + "!"));
		}
		else
		{
			SetText(MessageText, PrizeText(prize) + "!");
			After(RevealTime, () => ShowWin(Won));
		}
	}

	/// <summary>The game's win as its state counted it (with the jackpot), or the credits revealed.</summary>
	private double Won
	{
		get { return TotalWinnings > 0 ? TotalWinnings : credits; }
	}

	private static string TileText(Resource prize)
	{
		return prize.Name == PyramidProgressiveMachine.MoveUpResource ? "UP" : PrizeText(prize);
	}
}
