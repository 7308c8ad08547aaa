/*
 * Operation that subscribes to clicks on a set of UI items and completes once the required number
 * of distinct items has been picked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

///
/// Wait For Selection Operaton
///
/// This operation waits for the specified number of players to select
/// form a set of possible choices.
///
public class WaitForSelectionOperation : MachineOperation
{
    public WaitForSelectionOperation(IEnumerable<tk2dUIItem> possible, int count)
    {
        AutoComplete = false;
        Skippable = false;

        SelectCount = 0;
        SelectTotal = count;
        SelectableItems = new List<tk2dUIItem>(possible);

        // The total is clamped so completion stays reachable; e.g. asking for 5 picks from 3 items
        // requires only 3.
        if (SelectTotal > SelectableItems.Count)
        {
            SelectTotal = SelectableItems.Count;
        }
    }

    public event Action<tk2dUIItem> OnItemSelected;
    public bool LockSelection { get; set; }

    private int SelectCount { get; set; }
    private int SelectTotal { get; set; }
    private List<tk2dUIItem> SelectableItems { get; set; }

    protected override IEnumerator Process()
    {
        foreach (var item in SelectableItems)
        {
            // Process yields once; completion comes from OnItemClicked calling Complete.
            item.OnClickUIItem += OnItemClicked;
        }

        yield return null;
    }

    protected override void OnSkippedOrCompleted()
    {
        foreach (var item in SelectableItems)
        {
            item.OnClickUIItem -= OnItemClicked;
        }

        // Clearing the list and the event drops the references to the items and listeners after
        // teardown.
        SelectableItems.Clear();
        SelectableItems = null;
        OnItemSelected = null;
    }

    private void OnItemClicked(tk2dUIItem item)
    {
        if (LockSelection)
        {
            return;
        }

        // Unsubscribing and removing the clicked item means a second click on it doesn't count
        // again; while LockSelection is true, clicks are dropped without counting.
        item.OnClickUIItem -= OnItemClicked;
        SelectableItems.Remove(item);
        SelectCount += 1;

        if (OnItemSelected != null)
        {
            OnItemSelected(item);
        }

        // An equality check is enough because the count rises by exactly one per distinct item.
        if (SelectCount == SelectTotal)
        {
            Complete();
        }
    }
}
