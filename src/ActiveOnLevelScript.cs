/*
 * At start, activates its object only when the user's level number is at least Level; Invert flips
 * that result.
 */
using UnityEngine;

public class ActiveOnLevelScript : MonoBehaviour
{
    public int Level;
    public bool Invert;

	// Use this for initialization
	void Start ()
    {
        bool active = (UserManager.Instance.User.Level.LevelNum >= Level);
        if (Invert)
        {
            active = !active;
        }

        gameObject.SetActive(active);
	}
}
