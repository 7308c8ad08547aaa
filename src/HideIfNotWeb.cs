/*
 * Deactivates its own game object on the first frame, so it never stays visible.
 */
using UnityEngine;

public class HideIfNotWeb : MonoBehaviour
{
	private void Start()
	{
		gameObject.SetActive(false);
	}

	private void Update()
	{
	}
}
