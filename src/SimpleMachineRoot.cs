using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The root of a simple machine: the machine's name, its sounds and music, its big win animations and
/// the slot UI its features talk to.
/// </summary>
public class SimpleMachineRoot : MonoBehaviour
{
	/// <summary>
	/// A win celebration: the prefab shown over the machine and how long it plays.
	/// </summary>
	[Serializable]
	public class WinAnimation
	{
		public GameObject Prefab;
		public float Duration;
	}

	/// <summary>
	/// Plays the machine's sounds by name: one-shots through the audio manager, others on sources of
	/// their own so that they can be stopped.
	/// </summary>
	public class SoundPlayer
	{
		private readonly SimpleMachineRoot Root;
		private readonly Dictionary<string, AudioSource> Sources = new Dictionary<string, AudioSource>();

		public SoundPlayer(SimpleMachineRoot root)
		{
			Root = root;
		}

		public void Play(string name, bool oneShot = true, bool loop = false)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			AudioClip clip = SlotsAudioManager.Instance.GetSound(name, Root.MachineName);
			if (clip == null)
			{
				return;
			}

			if (oneShot)
			{
				SlotsAudioManager.Instance.Play(clip, 1f, 0f, -1f);
				return;
			}

			if (UserManager.Instance.User != null && UserManager.Instance.User.MuteSound)
			{
				return;
			}

			AudioSource source;
			if (!Sources.TryGetValue(name, out source) || source == null)
			{
				source = Root.gameObject.AddComponent<AudioSource>();
				source.playOnAwake = false;
				Sources[name] = source;
			}
			source.clip = clip;
			source.loop = loop;
			source.Play();
		}

		public void Stop(string name)
		{
			AudioSource source;
			if (name != null && Sources.TryGetValue(name, out source) && source != null)
			{
				source.Stop();
			}
		}

		public void StopAll()
		{
			foreach (AudioSource source in Sources.Values)
			{
				if (source != null)
				{
					source.Stop();
				}
			}
		}
	}

	/// <summary>
	/// The machine's name: the machine the lobby loaded, or the one set here.
	/// </summary>
	public string MachineName;

	public WinAnimation BigWinAnimation = new WinAnimation { Duration = 3f };
	public WinAnimation MegaWinAnimation = new WinAnimation { Duration = 4f };
	public WinAnimation UltraWinAnimation = new WinAnimation { Duration = 5f };

	private UILogic ui;

	/// <summary>
	/// The slot UI of the scene
	/// </summary>
	public UILogic UI
	{
		get
		{
			if (ui == null)
			{
				ui = FindObjectOfType<UILogic>();
			}
			return ui;
		}
	}

	public SoundPlayer Sound { get; private set; }

	/// <summary>
	/// The spin button state a feature holds the button in (a free spin round); null for none.
	/// </summary>
	public string ButtonStateOverride { get; set; }

	/// <summary>
	/// The music loop playing
	/// </summary>
	private AudioSource Music;

	void Awake()
	{
		LoadTarget target = FindObjectOfType<LoadTarget>();
		if (target != null && !string.IsNullOrEmpty(target.MachineName))
		{
			MachineName = target.MachineName;
		}

		Sound = new SoundPlayer(this);
	}

	void OnDestroy()
	{
		if (Sound != null)
		{
			Sound.StopAll();
		}

		if (Music != null)
		{
			HOTween.Kill(Music);
			Music.Stop();
			Destroy(Music.gameObject);
			Music = null;
		}
	}

	/// <summary>
	/// Fades the music playing out and the new loop in over the seconds; a null loop only fades out.
	/// </summary>
	public void CrossfadeTo(AudioSource newLoop, float seconds)
	{
		AudioSource oldLoop = Music;
		Music = newLoop;

		if (oldLoop == newLoop)
		{
			return;
		}

		if (newLoop != null)
		{
			float volume = newLoop.volume;
			if (seconds > 0)
			{
				newLoop.volume = 0f;
				HOTween.To(newLoop, seconds, "volume", volume);
			}
		}

		if (oldLoop != null)
		{
			HOTween.Kill(oldLoop);
			if (seconds > 0)
			{
				HOTween.To(oldLoop, seconds, new TweenParms().Prop("volume", 0f).OnComplete(() => StopLoop(oldLoop)));
			}
			else
			{
				StopLoop(oldLoop);
			}
		}
	}

	private void StopLoop(AudioSource loop)
	{
		if (loop == null)
		{
			return;
		}

		loop.Stop();
		Destroy(loop.gameObject);
	}
}
