/*
 * Shows one timed challenge. Init fills goal, prize, game, minimum bet and remaining time, marks
 * the challenge as seen and logs a view. For a completed challenge it swaps the timer and progress
 * bar for a completion animation. Open starts a once-a-second coroutine that refreshes the
 * countdowns and Close stops it. The OK button raises OnClose, redeems a completed challenge's
 * reward, refreshes the credit display, then closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Engine;
using System.Linq;

public class TimedChallengeDialog : DialogView 
{

	public tk2dTextMesh PrizeText;
	public tk2dTextMesh ChallengeText;
	public tk2dTextMesh GameText;
	public tk2dTextMesh MinBetText;
	public tk2dTextMesh TimeLeftLabel;
	public tk2dTextMesh TimeLeftText;
	public tk2dSprite Checkmark;
	public tk2dTextMesh Completed;
	public GameObject ClockHand;

	public ParticleSystem CheckParticles;
	public ParticleSystem FireworksParticles;

	public tk2dTextMesh NextChallengeLabel;
	public tk2dTextMesh NextChallengeText;

	public tk2dTextMesh OKButtonText;
	public tk2dUIItem OkButton;


	protected Challenge Challenge;

	//Progress Bar
	public GameObject ProgressBar;

	public tk2dTextMesh BarValueText;

	public tk2dSlicedSprite ColorBarSprite;
	public tk2dSlicedSprite BlackBarSprite;
	
	private Vector2 BarWidthDimensions;

	public event Action OnClose;

	private Coroutine timeUpdate;

	/// <summary>
	/// Subscribed in Awake, so the handler is attached once per instance however often Init runs.
	/// </summary>
	private void Awake() {
		OkButton.OnClick += OkButton_OnClick;
	}

	void Start ()
	{
	}

	public void Init(Challenge challenge, string source)
	{
		Challenge = challenge;
		// The goal depends on the user, so the title's {0} placeholder shows a per-user target.
		double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, Challenge);
		ChallengeText.text = string.Format(Challenge.Title, goal);

		PrizeText.text = Util.GetResourceDisplayString(ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, Challenge)) + "!";
		GameText.text = Challenge.Target;
		double minBet = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, Challenge);
		// A minimum bet of zero or below shows N/A.
		MinBetText.text = minBet > 0 ? minBet.ToString("N0") : "N/A";

		TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(Challenge);
		bool isCompleted = ChallengeManager.Instance.IsCompleted(Challenge);
		TimeLeftText.gameObject.SetActive(!isCompleted);
		TimeLeftLabel.gameObject.SetActive(!isCompleted);
		if (isCompleted)
		{
			DoCompletionAnimation();
			OKButtonText.text = "Collect";
		}

		// A relative -360 degree turn every 2 s, looping forever as a ticking clock.
		HOTween.To(ClockHand.transform, 2f, new TweenParms().Prop("rotation", new Vector3(0, 0, -360), true).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));

		//Set the progress bar
		BarWidthDimensions = BlackBarSprite.dimensions;
		double prog = ChallengeManager.Instance.GetProgress(UserManager.Instance.User, Challenge);
		// The black bar covers the unfinished part: a goal of 1000 and progress of 250 give 0.75,
		// so it shrinks to three quarters of its inspector width.
		float percentage = 1f - (float)(prog / goal);
		BlackBarSprite.dimensions = new Vector2(BarWidthDimensions.x * percentage, BarWidthDimensions.y);
		BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(prog) , goal);
		BarValueText.Commit();
		ProgressBar.SetActive(!isCompleted);

		if (SlotsAudioManager.Instance != null && isCompleted)
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/SwapSound") as AudioClip);
		}

		// The flag key is per challenge, so each challenge is marked seen on its own.
		UserManager.Instance.User.SetFlag("ChallengeDialogSeen_" + Challenge.Key);
		StatsManager.Instance.LogEvent("challengeDialogView", new Dictionary<string, object>() {
			{ "source", source },
			{ "challengeName", Challenge.Key }
		});
	}
	
	public override void Open ()
	{
		base.Open ();
		timeUpdate = StartCoroutine(UpdateTimers());
	}

	public override void Close ()
	{
		StopCoroutine(timeUpdate);
		base.Close ();
		StatsManager.Instance.LogEvent("challengeDialogCancel", new Dictionary<string, object>()
			{ { "challengeName", Challenge.Key  }
		});
	}
		
	protected IEnumerator UpdateTimers()
	{
		while (true)
		{
			if (TimeLeftText.gameObject.activeInHierarchy)
			{
				TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(Challenge);
			}

			if (NextChallengeText.gameObject.activeInHierarchy)
			{
				string nextText="SOON";
				// Another active, uncompleted challenge means one can be played now. Otherwise
				// this shows the countdown to the next scheduled challenge, or SOON if there is
				// none.
				if (ChallengeManager.Instance.ActiveChallenges.Count > 1 && ChallengeManager.Instance.ActiveChallenges.FirstOrDefault(ch => ch != Challenge && !ChallengeManager.Instance.IsCompleted(ch)) != null) {
					nextText = "RIGHT NOW!";		// we have other active not complete challenges
				} else if (ChallengeManager.Instance.NextChallenge != null) {
					nextText = ChallengeManager.Instance.FormatNextStartRemainingTime(ChallengeManager.Instance.NextChallenge); 
				}

				NextChallengeText.text = nextText;
			}
			
			yield return new WaitForSeconds(1.0f);
		} 
	}
	
	private void DoCompletionAnimation()
	{
		// Completed, Checkmark and the next-challenge texts start fully transparent and are faded
		// to alpha 1 by the delayed tweens below.
		Color color = Completed.color;
		color.a = 0;
		Completed.color = color;

		Color finalColor = Completed.color;
		finalColor.a = 1;

		Color checkColor = Checkmark.color;
		checkColor.a = 0;
		Checkmark.color = checkColor;

		Color nextColor = NextChallengeLabel.color;
		nextColor.a = 0;
		NextChallengeLabel.color = nextColor;
		NextChallengeText.color = nextColor;
		
		Color finalNextColor = NextChallengeLabel.color;
		finalNextColor.a = 1;

		// Starts ten times too large, so the sequence brings it to full size in 0.5 s, then pops
		// it to 1.2 and back between 0.55 s and 0.85 s.
		Completed.gameObject.transform.localScale = new Vector3(10, 10, 10);
		Completed.gameObject.SetActive(true);
		Checkmark.gameObject.SetActive(true);
		NextChallengeLabel.gameObject.SetActive(true);
		NextChallengeText.gameObject.SetActive(true);
		
		NextChallengeText.text = ChallengeManager.Instance.NextChallenge != null ? (ChallengeManager.Instance.FormatNextStartRemainingTime(Challenge)) : "COMING SOON";

		Sequence completeSeq = new Sequence();
		completeSeq.Insert(0, HOTween.To(Completed.transform, .5f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
		completeSeq.Insert(0, HOTween.To(Completed, .5f, new TweenParms().Prop("color", finalColor).Delay(1.0f).Ease(EaseType.Linear)));
		completeSeq.Insert(.55f, HOTween.To(Completed.transform, .15f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseOutSine)));
		completeSeq.Insert(.70f, HOTween.To(Completed.transform, .15f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseInSine)));
		completeSeq.Play();
		
		HOTween.To(Checkmark, .4f, new TweenParms().Prop("color", finalColor).Ease(EaseType.Linear).Delay(1.0f));
		
		HOTween.To(NextChallengeLabel, .75f, new TweenParms().Prop("color", finalNextColor).Delay(1.0f).Ease(EaseType.Linear).Delay(3.25f));
		HOTween.To(NextChallengeText, .75f, new TweenParms().Prop("color", finalNextColor).Delay(1.0f).Ease(EaseType.Linear).Delay(3.25f));

		// Invoke resolves these by method name, so renaming DoSparks, StopSparks or DoFireworks
		// silently breaks the timeline: sparks at 0.75 s, stopped at 1.4 s, fireworks at 2 s.
		Invoke("DoSparks", .75f);
		Invoke("StopSparks", 1.4f);
		
		Invoke("DoFireworks", 2.0f);
	}
	
	private void DoSparks()
	{
		CheckParticles.gameObject.SetActive(true);
		CheckParticles.Play();
		
		Sequence seq = new Sequence();
		// Moves the spark emitter through two fixed local points over 0.65 s in total.
		seq.Insert(0, HOTween.To(CheckParticles.transform, .25f, "localPosition", new Vector3(-121f, -95f, 0f)));
		seq.Insert(.25f, HOTween.To(CheckParticles.transform, .4f, "localPosition", new Vector3(-91f, -60f, 0f)));
		seq.Play();
	}

	private void StopSparks()
	{
		CheckParticles.Stop();
	}
	
	private void DoFireworks()
	{
		FireworksParticles.gameObject.SetActive(true);
	}
		

	private void OkButton_OnClick() {
		HOTween.Kill(this);
		if (OnClose != null) 
		{
			OnClose();
		}

		// The reward is granted only for completed challenges, after OnClose has already been
		// raised; the user is saved right after redeeming.
		if (ChallengeManager.Instance.IsCompleted(Challenge)) {
			Resource res = ChallengeManager.Instance.Redeem(UserManager.Instance.User, Challenge);
			UserManager.Instance.Save(true);

			UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
			if (ui != null) {
				// Releases the UI's dialog block and pushes the new credit total to the current
				// slot machine display.
				ui.CompleteDialogBlock();
				if (ui.CurrentSlotMachineUI != null) {
					ui.CurrentSlotMachineUI.UpdateCredits( 
						UserManager.Instance.User.Credits,
						false,
						false);
				}
			}

			// The roll-up sound plays only when the redeemed resource is named Credits.
			if (res != null && res.Name == "Credits") {
				if (SlotsAudioManager.Instance != null) {
					SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
				}
			}
		}
		

		Close();
	}
}
