// Stand-in for UnityEngine.AudioClip (Unity engine): a sound asset with a length, never heard.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds; a blank placeholder clip has 0.
		public float length { get; set; }
	}
}
