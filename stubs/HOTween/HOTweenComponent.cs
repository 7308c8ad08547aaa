// Stand-in for Holoville.HOTween.HOTweenComponent (HOTween visual editor): scene tweens; none are set up here.
using UnityEngine;

namespace Holoville.HOTween
{
	public class HOTweenComponent : MonoBehaviour
	{
	}
}
