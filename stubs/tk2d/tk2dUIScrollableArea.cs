// Stand-in for tk2dUIScrollableArea (2D Toolkit): a scrolled list; keeps its content length, page size and scroll value and raises OnScroll; the content is not moved.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public GameObject contentContainer;
	[SerializeField] float contentLength = 1f;
	[SerializeField] float percent;
	// Not in stock tk2d: the game's own addition, the length of one page.
	[SerializeField] float pageSize;

	public event Action<tk2dUIScrollableArea> OnScroll;

	public float ContentLength { get { return contentLength; } set { contentLength = value; } }
	public float PageSize { get { return pageSize; } set { pageSize = value; } }

	// Scroll position from 0 (start) to 1 (end).
	public float Value
	{
		get { return percent; }
		set
		{
			value = Mathf.Clamp01(value);
			if (value != percent)
			{
				percent = value;
				if (OnScroll != null)
				{
					OnScroll(this);
				}
			}
		}
	}

	// tk2d measures the drawn content; nothing has a size here, so this is how far apart the
	// content's active children lie along the axis they spread on.
	public float MeasureContentLength()
	{
		if (contentContainer == null)
		{
			return 0f;
		}
		Transform content = contentContainer.transform;
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		for (int i = 0; i < content.childCount; i++)
		{
			Transform child = content.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			Vector3 p = child.localPosition;
			min = any ? new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), 0f) : p;
			max = any ? new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), 0f) : p;
			any = true;
		}
		return Math.Max(max.x - min.x, max.y - min.y);
	}
}
