/*
 * On click, looks up the scene's UILogic and, only while a challenge is active, queues a
 * TimedChallengeDialog for that challenge with the source "lobby"; otherwise the click does
 * nothing.
 */
using UnityEngine;

public class ChallengesCarouselLogic : MonoBehaviour 
{
	public tk2dUIItem Button;

	// Use this for initialization
	void Start () 
	{
		Button.OnClick += () => 
		{
			var ui = FindObjectOfType<UILogic>();
			if (ChallengeManager.Instance.ActiveChallenge != null && ui != null)
			{
				TimedChallengeDialog timedChallengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
				timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby");
			}
		};
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
