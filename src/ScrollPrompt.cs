/*
 * Bobbing arrow tied to one page of a scroll area: it is visible and animating only while the
 * area's current page equals pageNumber, and page 0 prompts start active.
 */
using UnityEngine;
using Holoville.HOTween;

public class ScrollPrompt : MonoBehaviour {
	public tk2dUIScrollableArea Area;
	public int pageNumber;
	public bool pointingRight;

	bool activated;
	Tweener tween;
	Vector3 startPos;

	// Use this for initialization
	void Start () {
		startPos = transform.localPosition;
		if(Area != null)
		{
			// Page index = round(Value * max(0, ContentLength - PageSize) / PageSize); for
			// example, length 3000, page 1000 and Value 0.5 give 1. A PageSize of 0 or below maps
			// to page 0.
			Area.OnScroll += a => Area_OnPageLanded(a.PageSize > 0 ? (int)System.Math.Round(a.Value * System.Math.Max(0f, a.ContentLength - a.PageSize) / a.PageSize) : 0);
		}

		if(pageNumber == 0)
		{
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

	void Area_OnPageLanded(int page)
	{
		if(page == pageNumber)
		{
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

	public void Activate()
	{
		// The guard stops repeated scroll events from restarting the bob; position is reset so the
		// relative yoyo of 5 units down starts from the rest point.
		if(!activated)
		{
			if(tween != null)
			{
				tween.Kill();
			}
			GetComponent<tk2dSprite>().color = new Color(1,1,1,1);
			transform.localPosition = startPos;

			tween = HOTween.To(	transform,
			                   1f,
			                   new TweenParms().Prop(	"localPosition", 
			                                         new Vector3(0, -5f, 0), true)
			                   .Loops(-1)
			                   .Ease(EaseType.EaseInOutSine));
			tween.loopType = LoopType.Yoyo;

			activated = true;
		}
	}

	public void Deactivate()
	{
		if(tween != null)
		{
			tween.Kill();
		}
		GetComponent<tk2dSprite>().color = new Color(1,1,1,0);
		activated = false;
	}
}
