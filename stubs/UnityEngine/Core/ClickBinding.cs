// Stand-in only: the editor wiring of a tk2dUIItem's message target: a click on the item on this object calls
// 'method' on 'target' by reflection. Made by a prefab file's 'click' line or PlayerLoop.WireClick; cloned with its objects.
namespace UnityEngine
{
	internal sealed class ClickBinding : MonoBehaviour
	{
		[SerializeField] internal Component target;
		[SerializeField] internal string method;

		void Awake()
		{
			tk2dUIItem item = GetComponent<tk2dUIItem>();
			if (item != null)
			{
				item.OnClick += Clicked;
			}
		}

		void Clicked()
		{
			if (target != null && !ScriptMethods.CallMessage(target, method, null))
			{
				Debug.LogError("Click handler " + target.GetType().Name + "." + method + " not found");
			}
		}
	}
}
