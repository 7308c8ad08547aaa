/*
 * Central sound player kept as a single persistent instance: the Instance getter finds or creates
 * one, and Awake destroys duplicates and prepares a shared one-shot AudioSource. Plain clips play
 * through that shared source. Clips with an offset or length, and loops, each get a new GameObject
 * with its own AudioSource, tracked in playingSources and destroyed later by the LoopEnd
 * coroutine. Every play path checks the user's MuteSound flag first. GetSound resolves a name from
 * the latest slot bundle, then from machine-specific Resources, then from the general Audio
 * folder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlotsAudioManager : MonoBehaviour
{
		private static SlotsAudioManager instance;
		private AudioSource oneShotSource;
		private List<AudioSource> playingSources;
		
		public static SlotsAudioManager Instance {
				get {
						if (instance == null) {
								// On first access, this finds a manager already in the scene or
								// creates a GameObject for a new one; Awake runs during
								// AddComponent, sees instance still null, and keeps the new
								// manager across scenes.
								instance = FindObjectOfType(typeof(SlotsAudioManager)) as SlotsAudioManager;
								
								//If it doesn't exist, create one and attach it
				if (instance == null) {
										instance = new GameObject ("SlotsAudioManager").AddComponent<SlotsAudioManager> ();
								}
						}
			
						return instance;
				}
		}

		void Awake ()
		{
				if (instance == null) {
						instance = this;
						DontDestroyOnLoad (this.gameObject);
				} else if (instance != this) {
						// A second manager destroys itself and skips Setup, leaving the first one
						// in charge.
						Destroy (gameObject);
						return;
				}

				Setup ();
		}

		//PLAY MUSIC STUFF
		private void Setup ()
		{
				playingSources = new List<AudioSource> ();
				if (oneShotSource == null) {
						oneShotSource = this.gameObject.GetComponent<AudioSource> ();
				}
				if (oneShotSource == null) {
						oneShotSource = this.gameObject.AddComponent<AudioSource> ();
						oneShotSource.playOnAwake = false;
				}
				// The tag must be defined in the project's tag list; Unity throws when an
				// undefined tag is assigned.
				oneShotSource.tag = "SoundSource";
		}

		public float Play (AudioClip clip, float vol = 1, float offset = 0, float length = -1)
		{
				if (clip == null) {
						Debug.Log ("SOUND NOT FOUND");
						return 0;
				}
				if (!UserManager.Instance.User.MuteSound) {
						// With the defaults, the clip plays on the shared source and the full clip
						// length is returned.
						if (offset == 0 && length == -1) {
								oneShotSource.PlayOneShot (clip, vol);
								return clip.length;
						} else {
								AudioSource src = BuildNewAudioSource ();
								playingSources.Add (src);
								src.clip = clip;
								src.volume = vol;
								src.time = offset;
								src.Play ();
								// LoopEnd stops and destroys the dedicated source after length
								// seconds, or after the rest of the clip; e.g. a 4 s clip with
								// offset 1 stops after 3 s. The value returned is clip length
								// minus offset even when length is shorter.
								StartCoroutine (LoopEnd (src, length == -1 ? clip.length - offset : length, vol));
								return clip.length - offset;
						}
				} else {
						return 0;
				}
		}

		//This creates a builds a dummy object
		public AudioSource PlayNewSource (AudioClip clip)
		{
				if (clip == null) {
						Debug.Log ("Invalid AudioClip");
						return null;
				}

				if (UserManager.Instance.User.MuteSound) {
						return null;
				}

				AudioSource src = BuildNewAudioSource ();
				src.clip = clip;
				// This source is neither added to playingSources nor passed to LoopEnd, so nothing
				// in this class stops or destroys it.
				src.Play ();

				return src;
		}

		public float Play (AudioSource src, float vol = 1, float offset = 0, float length = -1)
		{
				//Sometimes you wanna kill multiple audioSources at once...
				if (src == null) {
						Debug.Log ("SOUND NOT FOUND");
						return 0;
				}
				if (!UserManager.Instance.User.MuteSound) {
						if (offset == 0 && length == -1) {
								src.Play ();
								return src.clip.length;
						} else {
								// A passed-in source played with an offset or length is destroyed
								// by LoopEnd together with its GameObject.
								playingSources.Add (src);
								src.time = offset;
								src.Play ();
								StartCoroutine (LoopEnd (src, length == -1 ? src.clip.length - offset : length, vol));
								return src.clip.length - offset;
						}
				} else {
						return 0;
				}
		}

		public float PlayFromSet (List<AudioClip> soundFiles, float vol = 1, float offset = 0)
		{
				if (soundFiles.Count > 0)
						return Instance.Play (soundFiles [Random.Range (0, soundFiles.Count)], 1, 0);
				else
						return 0;
		}

		public float PlayFromSet (List<string> soundNames, float vol = 1, float offset = 0)
		{
				string soundName = soundNames [Random.Range (0, soundNames.Count)];
				// The clip is loaded from Resources on each call; a missing resource gives a null
				// clip, which Play logs before returning 0.
				AudioClip clip = Resources.Load ("Audio/" + soundName) as AudioClip;

				return Instance.Play (clip, 1, 0);
		}

		public void Stop ()
		{
				oneShotSource.Stop ();
		}

		public AudioSource Loop (string sound, string machineName, float vol = 1, float startOffset = 0, float totalLength = 5, AudioClip endingClip = null)
		{
				return Loop (GetSound (sound, machineName), vol, startOffset, totalLength, endingClip);
		}

		public AudioSource Loop (AudioClip clip, float vol = 1, float startOffset = 0, float totalLength = 5, AudioClip endingClip = null)
		{
				if (!UserManager.Instance.User.MuteSound) {
						AudioSource src = BuildNewAudioSource ();
						playingSources.Add (src);
						src.clip = clip;
						src.volume = vol;
						src.loop = true;
						src.time = startOffset;
						src.Play ();
						// Without an endingClip, the looping source runs until something kills it.
						// With one, LoopEnd starts the ending clip 0.5 s before totalLength and
						// destroys the loop at totalLength.
						if (endingClip != null)
								StartCoroutine (LoopEnd (src, totalLength, vol, endingClip));

						return src;
				} else {
						return null;
				}
		}
		//This handles setting the audio source back to 0 and killing the sound...
		public IEnumerator LoopEnd (AudioSource src, float totalLength, float vol = 1, AudioClip endingClip = null)
		{
				if (!UserManager.Instance.User.MuteSound) {
						// If sound is muted when the coroutine starts, it ends at once and leaves
						// src alone.
						yield return new WaitForSeconds (totalLength - 0.5f);
						if (endingClip != null) {
								Play (endingClip, vol, 0, -1);
						}
						yield return new WaitForSeconds (0.5f);
						KillAudioSource (src);
				}
		}

		private AudioSource BuildNewAudioSource ()
		{
				GameObject go = new GameObject ("LoopingAudioSource");
				// Each call makes a new top-level GameObject, separate from the manager.
				return go.AddComponent (typeof(AudioSource)).GetComponent<AudioSource> ();
		}

		private void KillAudioSource (AudioSource src)
		{
				// Unity's null check also covers a source whose GameObject was already destroyed.
				if (src != null) {
						if (playingSources != null && playingSources.Contains (src)) {
								playingSources.Remove (src);
						}
			
						src.Stop ();
						Destroy (src.gameObject);	
				}
		}

		//PLAY COMMON SOUND
		public float PlaySound (string sound, string machineName = "", float vol = 1, float startOffset = 0)
		{
				AudioClip clip = GetSound (sound, machineName);
				if (clip == null) {
						return 0;
				}
				return Instance.Play (clip, vol, startOffset);
		}

		public AudioClip GetSound (string sound, string machineName)
		{
				// Lookup order is the latest loader's bundle, then "<machineName>Audio/<sound>",
				// then "Audio/<sound>"; e.g. machine "Dragon" with sound "Win" tries
				// "DragonAudio/Win" before "Audio/Win".
				if (SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle.Contains (sound)) {
						return SlotLoader.LatestLoader.Bundle.LoadAsset (sound) as AudioClip;
				}

				var clip = Resources.Load (machineName + "Audio/" + sound) as AudioClip;
				if (clip == null) {
						clip = Resources.Load ("Audio/" + sound) as AudioClip;
				}
				if (clip == null) {
						return null;
				}

				return clip;
		}
}
