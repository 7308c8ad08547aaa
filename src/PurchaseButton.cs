/*
 * One selectable credit package row. Setup fills the amount, bonus percentage, total and price
 * labels, stores the ID and sets the starting selection. A click only raises OnSelected with the
 * ID, leaving the owner to set Selected on this and the other rows. Setting Selected swaps the bar
 * and checkbox sprites and recolors the price.
 */
using System;
using UnityEngine;

public class PurchaseButton : MonoBehaviour
{
    public tk2dSlicedSprite Bar;
    public tk2dSprite Checkbox;
    public tk2dTextMesh Base;
    public tk2dTextMesh Percentage;
    public tk2dTextMesh Final;
    public tk2dTextMesh Cost;

    public string ID;
    private bool selected = false;

    public event Action<string> OnSelected;

    private void Start()
    {
        GetComponent<tk2dUIItem>().OnClick += PurchaseButton_OnClick;
    }

    /// <summary>
    /// Clicking does not change Selected itself; the listener decides which row becomes selected.
    /// </summary>
    private void PurchaseButton_OnClick()
    {
        if (OnSelected != null)
        {
            OnSelected(ID);
        }
    }

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            if(selected)
            {
                Bar.SetSprite("buy_bar_select");
                Checkbox.SetSprite("buy_check_yes");
                Cost.color = new Color(0.015f, 0.275f, 0.024f);
            }
            else
            {
                Bar.SetSprite("buy_bar_unselect");
                Checkbox.SetSprite("buy_check_no");
                Cost.color = new Color(0.43f, 0.184f, 0.03f);
            }
        }
    }

    public void Setup(string id, float baseAmount, float percent, float final, float cost, bool startSelected)
    {
        Base.text = Util.CreditFormat(baseAmount);
        Percentage.text = Util.CreditFormat(percent) + "% FREE";
        Final.text = Util.CreditFormat(final);
		// Cost is divided by 100.0, so a value of 499 is passed as 4.99 and formatted with
		// decimals shown.
		Cost.text = "$" + Util.CreditFormat(cost / 100.0, false, false, Util.DecimalFormat.ShowDecimals);
        Base.Commit();
        Percentage.Commit();
        Final.Commit();
        Cost.Commit();

        ID = id;
        // Set through the property so the sprites and price color match the starting state.
        Selected = startSelected;
    }
}
