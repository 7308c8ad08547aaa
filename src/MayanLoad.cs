/*
 * Loads a level additively in the background, shows its progress, and then shows a continue
 * button. Clicking it turns off the game's modal UI and hides Content. The first click also
 * destroys this object and calls LoadingBetReminder.
 */
using UnityEngine;
using System.Collections;

public class MayanLoad : MonoBehaviour
{
	public Camera LoadingCamera;
	public GameObject Content;
	public int LevelToLoad;
	public tk2dUIProgressBar Progress;
	public tk2dUIItem ContinueButton;
	public Material BGOverride;
	public GameObject BG;

	private AsyncOperation Async;
	private bool registered;

	private IEnumerator Start()
	{
		ContinueButton.gameObject.SetActive(false);
		Async = Application.LoadLevelAdditiveAsync(LevelToLoad);

		// Unity resumes the coroutine once the level load has finished.
		yield return Async;

		Debug.Log("Loaded");
	
		ContinueButton.gameObject.SetActive(true);
		ContinueButton.OnClick += ContinueButton_OnClick;
		Progress.gameObject.SetActive(false);
	}
	
	private void ContinueButton_OnClick()
	{
		Debug.Log("Destroying!");
		var logic = (GameLogic)FindObjectOfType(typeof(GameLogic));
		logic.UI.Modal = ModalMode.Off;

		if (!registered)
		{
			// Destroy takes effect at the end of the frame, so the lines after it still run.
			Destroy(this.gameObject);
			registered = true;
			logic.LoadingBetReminder();
		}
		Content.SetActive(false);
		
	}

	
	// Update is called once per frame
	private void Update()
	{
		if(Async != null){
			// The bar is not updated once progress reaches 1.
			if (Async.progress < 1f)
			{
				Progress.Value = Async.progress;
			}
		}
	}
}
