// Stand-in for Parse.ParseInitializeBehaviour (Parse SDK): the scene object holding the application keys; Awake initializes the (in-memory) client
// and, as the SDK does, keeps the object across scene loads.
using UnityEngine;

namespace Parse
{
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;

		public virtual void Awake()
		{
			DontDestroyOnLoad(gameObject);
			Debug.Log("Parse: initialized for application " + applicationID);
		}
	}
}
