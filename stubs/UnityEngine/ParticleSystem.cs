// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state kept over simulated time, nothing drawn.
// As Unity's defaults: plays on creation for 5 s without looping, and its particles live 5 s more.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		const float Duration = 5f;
		const float Lifetime = 5f;

		float stopTime;

		public ParticleSystem()
		{
			Play();
		}

		public bool isPlaying { get { return Time.time < stopTime; } }

		public void Play()
		{
			stopTime = Time.time + Duration;
		}

		public void Stop()
		{
			if (isPlaying)
			{
				stopTime = Time.time;
			}
		}

		public bool IsAlive()
		{
			return Time.time < stopTime + Lifetime;
		}
	}
}
