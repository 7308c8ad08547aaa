// Stand-in for UnityEngine.AudioSource (Unity engine): values kept over simulated time, nothing is played.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		bool playing;
		float position;   // seconds into the clip when not playing, or when play started
		float startedAt;  // Time.time when play started

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;

		// Playing until stopped, or until the clip's length has passed (never for a looping or zero-length clip).
		public bool isPlaying
		{
			get
			{
				Advance();
				return playing;
			}
		}

		public float time
		{
			get
			{
				Advance();
				return playing ? position + (Time.time - startedAt) : position;
			}
			set
			{
				position = value;
				startedAt = Time.time;
			}
		}

		// As Unity: a source with a clip that plays on awake starts when it wakes.
		void Awake()
		{
			if (playOnAwake && clip != null)
			{
				Play();
			}
		}

		void Advance()
		{
			float length = clip != null ? clip.length : 0f;
			if (!playing || length <= 0f)
			{
				return;
			}
			float at = position + (Time.time - startedAt);
			if (loop)
			{
				position = at % length;
				startedAt = Time.time;
			}
			else if (at >= length)
			{
				playing = false;
				position = 0f;
			}
		}

		public void Play()
		{
			Advance();
			if (playing)
			{
				position = 0f;
			}
			playing = true;
			startedAt = Time.time;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		public void Pause()
		{
			position = time;
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			position = 0f;
		}
	}
}
