using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

/// <summary>
/// Builds a paged pay table for a slot: one entry per group of payouts that share the same matching
/// symbols, plus each wild symbol that has no group of its own. Entries are laid out EntriesPerPage
/// to a page in a grid Columns wide. Prev and Next step through the pages, and both Play and the
/// close button raise OnPlayClicked and then close.
/// </summary>
public class HelpDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh LinesText;
	public tk2dTextMesh PageText;
	public GameObject PageRoot;
	public LoadingPanelEntry EntryPrefab;

	public tk2dUIItem PlayButton;
	public tk2dUIItem CloseButton;
	public tk2dUIItem NextButton;
	public tk2dUIItem PrevButton;

	public int EntriesPerPage = 6;
	public int Columns = 2;
	public float ColumnWidth = 400f;
	public float RowHeight = 110f;
	public float FirstRowY = 120f;

	public event Action OnPlayClicked;

	private List<GameObject> Pages = new List<GameObject>();
	private int CurrentPage;

	private void Awake()
	{
		EntryPrefab.gameObject.SetActive(false);

		PlayButton.OnClick += PlayButton_OnClick;
		CloseButton.OnClick += PlayButton_OnClick;
		NextButton.OnClick += NextButton_OnClick;
		PrevButton.OnClick += PrevButton_OnClick;
	}

	public void BuildDialog(SlotConfig config, tk2dSpriteCollectionData artSet)
	{
		// Destroys pages from an earlier build so that a rebuild starts empty.
		foreach (GameObject page in Pages)
		{
			Destroy(page);
		}
		Pages.Clear();

		TitleText.text = config.Name;
		TitleText.Commit();

		int lines = config.Paylines != null ? config.Paylines.Count : 0;
		// 1 payline gives "1 LINE", 20 give "20 LINES", and none gives "PAYS ANYWHERE".
		LinesText.text = lines > 0 ? string.Format("{0} {1}", lines, lines == 1 ? "LINE" : "LINES") : "PAYS ANYWHERE";
		LinesText.Commit();

		List<string> keys = new List<string>();
		Dictionary<string, List<Payout>> payouts = new Dictionary<string, List<Payout>>();
		Dictionary<string, List<Symbol>> symbols = new Dictionary<string, List<Symbol>>();

		if (config.Payouts != null)
		{
			foreach (Payout payout in config.Payouts)
			{
				List<Symbol> matching = payout.GetMatchingSymbols().ToList();
				if (matching.Count == 0)
				{
					continue;
				}

				// Payouts are grouped by the comma-joined names of their matching symbols, in
				// first-seen order, so every count for the same symbol set lands in one entry.
				string key = string.Join(",", matching.Select(s => s.Name).ToArray());
				if (!payouts.ContainsKey(key))
				{
					keys.Add(key);
					payouts[key] = new List<Payout>();
					symbols[key] = matching;
				}
				payouts[key].Add(payout);
			}
		}

		if (config.Symbols != null)
		{
			foreach (Symbol symbol in config.Symbols)
			{
				// A wild's key is its bare name, the same key that a payout matching only that
				// wild gets, so the wild is added only when no such payout exists.
				if (symbol.IsWild && !payouts.ContainsKey(symbol.Name))
				{
					keys.Add(symbol.Name);
					payouts[symbol.Name] = new List<Payout>();
					symbols[symbol.Name] = new List<Symbol> { symbol };
				}
			}
		}

		for (int i = 0; i < keys.Count; i++)
		{
			int pageIndex = i / EntriesPerPage;
			if (pageIndex >= Pages.Count)
			{
				GameObject page = new GameObject("Page" + (pageIndex + 1));
				Radical.SetParent(page, PageRoot);
				Pages.Add(page);
			}

			int slot = i % EntriesPerPage;
			GameObject entryObject = Util.InstantiateOnParent(EntryPrefab.gameObject, Pages[pageIndex].transform);
			entryObject.name = keys[i];
			// With the defaults (6 per page, 2 columns, width 400, row height 110, first row 120),
			// slot 0 sits at (-200, 120), slot 1 at (200, 120) and slot 5 at (200, -100); entry 6
			// starts page 2.
			entryObject.transform.localPosition = new Vector3((slot % Columns - (Columns - 1) * 0.5f) * ColumnWidth, FirstRowY - (slot / Columns) * RowHeight, 0f);
			entryObject.SetActive(true);

			LoadingPanelEntry entry = entryObject.GetComponent<LoadingPanelEntry>();
			// The first symbol of a group supplies the icon, taken from artSet when one is given
			// and otherwise from the entry sprite's own collection.
			Symbol first = symbols[keys[i]][0];
			if (artSet != null)
			{
				entry.Sprite.SetSprite(artSet, first.ArtAsset);
			}
			else
			{
				entry.Sprite.SetSprite(first.ArtAsset);
			}
			entry.Text.text = GetEntryText(symbols[keys[i]], payouts[keys[i]]);
			entry.Text.Commit();
		}

		ShowPage(0);
	}

	private string GetEntryText(List<Symbol> matching, List<Payout> payouts)
	{
		List<string> lines = new List<string>();
		// A header of ANY MIX marks a group where any of several symbols counts, and WILD marks a
		// lone wild. The rows then list payouts from the highest count down.
		if (matching.Count > 1)
		{
			lines.Add("ANY MIX");
		}
		else if (matching[0].IsWild)
		{
			lines.Add("WILD");
		}

		foreach (Payout payout in payouts.OrderByDescending(p => p.Count))
		{
			lines.Add(string.Format("{0} - {1}", payout.Count, GetRewardText(payout)));
		}

		return string.Join("\n", lines.ToArray());
	}

	private string GetRewardText(Payout payout)
	{
		string amount = Util.CreditFormat(payout.Amount, false, false, Util.DecimalFormat.OptionalDecimals);
		switch (payout.RewardType)
		{
		case Resource.CreditsType:
			return amount;
		case Payout.ExpReward:
			return amount + " XP";
		case Payout.BonusReward:
			return "BONUS";
		case Payout.FreeSpinReward:
			return amount + " FREE SPINS";
		default:
			return amount + " " + payout.RewardType.ToUpper();
		}
	}

	private void ShowPage(int index)
	{
		// Clamps the index into range. With no pages, Min gives -1 and Max raises it to 0, and
		// both arrows end up hidden.
		CurrentPage = Math.Max(0, Math.Min(index, Pages.Count - 1));
		for (int i = 0; i < Pages.Count; i++)
		{
			Pages[i].SetActive(i == CurrentPage);
		}

		// The page counter, for example "2/3", is shown only when there is more than one page.
		PageText.text = Pages.Count > 1 ? string.Format("{0}/{1}", CurrentPage + 1, Pages.Count) : string.Empty;
		PageText.Commit();

		PrevButton.gameObject.SetActive(CurrentPage > 0);
		NextButton.gameObject.SetActive(CurrentPage < Pages.Count - 1);
	}

	private void NextButton_OnClick()
	{
		ShowPage(CurrentPage + 1);
	}

	private void PrevButton_OnClick()
	{
		ShowPage(CurrentPage - 1);
	}

	private void PlayButton_OnClick()
	{
		if (OnPlayClicked != null)
		{
			OnPlayClicked();
		}

		Close();
	}

	public override void Close()
	{
		PlayButton.OnClick -= PlayButton_OnClick;
		CloseButton.OnClick -= PlayButton_OnClick;
		NextButton.OnClick -= NextButton_OnClick;
		PrevButton.OnClick -= PrevButton_OnClick;
		base.Close();
	}
}
