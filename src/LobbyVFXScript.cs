/*
 * Spawns one copy of the flash effect prefab at a fixed world position when the object starts, if
 * a prefab is assigned.
 */
using UnityEngine;
using DataUtils;
using Engine;

public class LobbyVFXScript : MonoBehaviour {

    public GameObject flashVFX;

    // Use this for initialization
    void Start()
    {
        Vector3 pos = new Vector3(61, 50, 586);

        // Flash
        if (flashVFX != null)
        {
            GameObject flash = (GameObject)Instantiate(flashVFX);
            flash.transform.position = pos;
        }
    }
}
