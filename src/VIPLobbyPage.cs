/*
 * Fills a grid of lobby cards, one column per configured machine. Populate stores the layout,
 * builds the card objects once through TryBuildCards, then builds a bundle array for each column
 * and hands it to SetCard. SetCard fills each row's card, enables it from the active unlock
 * modifier and routes its click to OnCardClick. RefreshCardLocks can run afterwards to update the
 * lock state of the built cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.Config;
using UnityEngine;

public class VIPLobbyPage : LobbyPage
{
    public override void Populate(LobbyLayoutConfig layoutConfig)
    {
        Config = layoutConfig;

        // Build the cards as well.
        TryBuildCards();

        // get the bundle descriptions...
        // look up each machine name (x3) to see if the bundle config includes one
        for (int col = 0; col < LobbyLayoutConfig.CellsOnX; col++)
        {
            List<BundleDescription> existingBundles = UserManager.Instance.User.LastBundleConfig.Bundles;
            List<BundleDescription> newBundles = new List<BundleDescription>();

            string machineName = null;
            if (col < Config.MachineName.Length)
            {
                machineName = Config.MachineName[col];
            }

            // Row 0 always receives null, so a found bundle lands in row 1.
            newBundles.Add(null);
            if (!string.IsNullOrEmpty(machineName))
            {

                BundleDescription bundle = existingBundles.FirstOrDefault(b => b.Name == machineName);
                // A name containing "ComingSoon" gets a local description even when a configured
                // bundle exists.
                if (machineName.Contains("ComingSoon"))
                {
                    bundle = new BundleDescription {Name = machineName, LoadType = "local"};
                }

                if (bundle == null)
                {
                    Debug.LogError("Couldnt find bundle for name: " + machineName);
                }
                else
                {
                    newBundles.Add(bundle);
                }
            }

            SetCard(col, newBundles.ToArray());
        }
    }

    private void TryBuildCards()
    {
        if (Cards1x1 != null)
            return;

        // Cards are built only while Cards1x1 is null. Card i sits at column i % CellsOnX and row
        // i / CellsOnX, with rows stepping downward; with three columns, i = 4 is column 1, row 1.
        Cards1x1 = new LobbyCard[LobbyLayoutConfig.CellCount];
        for (int i = 0; i < LobbyLayoutConfig.CellCount; i++)
        {
            int col = i % LobbyLayoutConfig.CellsOnX;
            int row = i / LobbyLayoutConfig.CellsOnX;

            LobbyCard lc = Instantiate(SingleCardPrefab);
            lc.transform.parent = CardParent;
            lc.transform.localPosition = new Vector3(col * SingleCardWidth, row * -SingleCardHeight);
            Cards1x1[i] = lc;
        }
    }

    private void SetCard(int column, BundleDescription[] bundles)
    {
        LobbyCard[] activeCardGroup = Cards1x1;
        UnlockMachinesModifier unlockMods = Modifier.GetActive<UnlockMachinesModifier>();

        // "All" in the modifier enables every card; otherwise only bundles named in it are
        // enabled.
        bool unlocked = unlockMods != null && (unlockMods.Machines.IndexOf("All") != -1);

        for (int row = 0; row < LobbyLayoutConfig.CellsOnY; row++)
        {
            int index = column + (row*LobbyLayoutConfig.CellsOnX);

            if (index < Cards1x1.Length)
            {
                Cards1x1[index].gameObject.SetActive(true);
            }

            if (activeCardGroup != null && bundles != null && index < activeCardGroup.Length)
            {
                BundleDescription md = null;
                // Rows beyond the bundle array get null; with CellsOnX 3, column 2, row 1 uses
                // card 5 and bundles[1].
                if (row >= 0 && row < bundles.Length)
                {
                    md = bundles[row];
                }

                bool enabled = unlocked ||
                               (unlockMods != null && md != null &&
                                (unlockMods.Machines.IndexOf(md.Name) != -1));


                activeCardGroup[index].Populate(md, enabled);
                // index is declared inside the loop body, so each closure keeps its own card.
                activeCardGroup[index].OnClick = delegate(BundleDescription machineDescription)
                {
                    if (OnCardClick != null)
                    {
                        OnCardClick(activeCardGroup[index]);
                    }
                };

                var arrIndex = column + (row*LobbyLayoutConfig.CellsOnX);
                EnabledCards[arrIndex] = activeCardGroup[index];
            }
        }
    }

    public void RefreshCardLocks()
    {
        if (Cards1x1 != null)
        {
            foreach (LobbyCard lc in Cards1x1)
            {
                // Every card must carry a LobbyCardVIP component.
                lc.GetComponent<LobbyCardVIP>().RefreshLock();
            }
        }
    }
}
