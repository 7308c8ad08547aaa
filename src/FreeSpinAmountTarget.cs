/*
 * Shows the user's FreeSpin resource count in a text mesh, filled at start when that resource
 * exists and on any later SetAmount call.
 */
using System;
using System.Linq;
using UnityEngine;
using Engine;

public class FreeSpinAmountTarget : MonoBehaviour {

    public tk2dTextMesh Text;
    public string FormattedMessage;

	// Use this for initialization
	void Start () {

        if (UserManager.Instance.User.Resources.ContainsKey("FreeSpin"))
        {
            SetAmount(UserManager.Instance.User.GetResource("FreeSpin").Count);
        }
	}

    public void SetAmount(double amount)
    {

        if (Text == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(FormattedMessage))
        {
            Text.text = ((int)amount).ToString();
        }
        else
        {
            // The amount is truncated to an int and passed as argument {0}, so 3.7 with "{0}
            // spins" gives "3 spins".
            Text.text = string.Format(FormattedMessage, (int)amount);
        }

    }

}
