/*
 * A dialog whose play action loads the LobbyLoader scene and then closes itself if CloseOnReload
 * is set.
 */
using UnityEngine;


public class UserModNotif : DialogView
{
	public tk2dTextMesh Text;

    public bool CloseOnReload
    {
        get;
        set;
    }

    public void UIPlay()
    {
        Application.LoadLevel("LobbyLoader");

        if (CloseOnReload)
        {
            Close();
        }
    }
}
