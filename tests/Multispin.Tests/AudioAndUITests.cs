/*
 * Runs the game inside the test process and calls its audio, credit and dialog code directly, with
 * short scripted waits between calls so frames can pass. Each test starts the game, waits briefly,
 * then creates or finds the components it needs. It asserts on their state after further waits,
 * and it writes any file the game must read before calling the code that reads it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>Sounds, music, the credit display and the lobby's dialogs, called in this process.</summary>
	[Collection(InProcess.Collection)]
	public class AudioAndUITests
	{
		[Fact]
		public void SoundsPlayFromTheirOffsetLoopsKeepTheirSettingsAndMusicTiedToSpinPlaysOnASpin()
		{
			using (InProcess game = new InProcess())
			{
				game.Play("wait 3\n");
				SlotsAudioManager audio = SlotsAudioManager.Instance;
				AudioClip clip = new AudioClip { name = "Long", length = 10 };
				Assert.Equal(8, audio.Play(clip, 1, 2));
				// Single throws unless exactly one AudioSource holds the clip, so this also checks
				// that Play put the clip on one source.
				AudioSource played = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(source => source.clip == clip);

				AudioSource loop = audio.Loop("TestLoop", "", 0.5f, 1, 2, new AudioClip { name = "LoopEnd", length = 1 });
				Assert.Equal(0.5f, loop.volume);
				Assert.Equal(1, loop.time);
				game.Play("wait 1\n");
				Assert.True(played.isPlaying);
				game.Play("wait 1.5\n");
				// Compared with Unity's == rather than Assert.Null, so a source that has been
				// destroyed counts as null here.
				Assert.True(loop == null);

				// music tied to spin, off until the first spin starts it
				GameObject background = new GameObject("Background");
				background.AddComponent<tk2dSprite>();
				BGManager manager = background.AddComponent<BGManager>();
				manager.SlotMusic = new GameObject("SlotMusic").AddComponent<AudioSource>();
				manager.SlotMusic.clip = new AudioClip { name = "Music", length = 60 };
				manager.MusicTiedToSpin = true;
				// A short wait lets a frame run the manager's own startup first; the music must
				// still be off after it.
				game.Play("wait 0.1\n");
				Assert.False(manager.SlotMusic.isPlaying);
				manager.SpinStart();
				Assert.True(manager.SlotMusic.isPlaying);
			}
		}

		[Fact]
		public void CreditsCountUpFromTheSetAmountAndTheLobbyHearsOfAClosedRatingAndARedeemedReward()
		{
			using (InProcess game = new InProcess())
			{
				game.Play(SocialTests.ToLobby);
				CreditAmountTarget credits = new GameObject("Credits").AddComponent<CreditAmountTarget>();
				credits.TextField = new GameObject("CreditText").AddComponent<tk2dTextMesh>();
				credits.SetAmount(1000);
				credits.Increment(2000);
				game.Play("wait 0.25\n");
				// Both ends of the range are excluded, so the display must be partway through its
				// count after a quarter second, neither at 1000 nor finished. The commas are
				// stripped because the text is grouped.
				Assert.InRange(double.Parse(credits.TextField.text.Replace(",", "")), 1100, 1900);

				UILogic ui = UnityEngine.Object.FindObjectOfType(typeof(UILogic)) as UILogic;
				bool closed = false;
				ui.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1").OnClose = () => closed = true;
				game.Play("wait 1\nclick RateCloseButton\nwait 1\n");
				Assert.True(closed);

				// a reward link redeemed in the lobby, where no machine UI is
				string rewards = new Uri(PlatformConstants.REMOTE_GAME_BASE + "/Rewards/").LocalPath;
				Directory.CreateDirectory(rewards);
				File.WriteAllText(Path.Combine(rewards, "Spring.bytes"), "<UserMod Version=\"1\" Message=\"A spring gift!\"><Delta Name=\"Credits\" Count=\"1000\" /></UserMod>");
				string message = null;
				ui.OnRewardRedeemed += text => message = text;
				ui.StartCoroutine(ui.RedeemReward("Spring"));
				game.Play("wait 1\n");
				Assert.Equal("A spring gift!", message);
			}
		}
	}
}
