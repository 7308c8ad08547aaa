using UnityEngine;


public class SalesCarouselLogic : MonoBehaviour 
{
	public tk2dUIItem Button;
	
	// Use this for initialization
	void Start () 
	{
		Button.OnClick += () => {
			// Does nothing when no UILogic exists in the scene.
			var ui = FindObjectOfType<UILogic>(); 
			if (ui != null) {
                ui.ShowPurchaseDialog("salescarousel");
			}
		};
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
