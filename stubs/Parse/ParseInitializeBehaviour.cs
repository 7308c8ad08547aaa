// Stand-in for Parse.ParseInitializeBehaviour (Parse SDK): the scene object holding the application keys; Awake initializes the (in-memory) client.
using UnityEngine;

namespace Parse
{
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;

		public virtual void Awake()
		{
			Debug.Log("Parse: initialized for application " + applicationID);
		}
	}
}
