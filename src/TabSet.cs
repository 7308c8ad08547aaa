/*
 * Groups tabs so a click on one selects it, deselects every other listed tab, then raises TabClick
 * with that tab; Select may also be called directly, and Select(null) clears them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TabSet : MonoBehaviour
{
	public List<Tab> Tabs;

	public event EventHandler<TabEventArgs> TabClick;

	public Tab SelectedTab { get; private set; }

	private void Awake()
	{
		if (Tabs == null)
		{
			Tabs = new List<Tab>();
		}
		if (Tabs.Count == 0)
		{
			// With no tabs assigned, the Tab components found under this object are used.
			Tabs.AddRange(GetComponentsInChildren<Tab>());
		}

		foreach (Tab tab in Tabs)
		{
			tab.Click += Tab_Click;
		}
	}

	public void Select(Tab selected)
	{
		SelectedTab = selected;
		foreach (Tab tab in Tabs)
		{
			tab.SetSelected(tab == selected);
		}
	}

	private void Tab_Click(Tab tab)
	{
		Select(tab);

		if (TabClick != null)
		{
			TabClick(this, new TabEventArgs() { Tab = tab });
		}
	}
}
