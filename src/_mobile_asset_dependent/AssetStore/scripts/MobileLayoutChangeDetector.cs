/*
 * Keeps the layout groups on this object switched off except for one FixedUpdate step after its
 * rect changes: a change enables any vertical or horizontal layout group, and the next unchanged
 * step disables them.
 */
using UnityEngine;

public class MobileLayoutChangeDetector : MonoBehaviour 
{
	RectTransform rt;
	bool isActive;

	/// <summary>
	/// Starts as an empty Rect, so the first step counts as a change unless the rect is zero-sized.
	/// </summary>
	Rect currentRect = new Rect();
	// Use this for initialization
	void Start () 
	{
		rt = GetComponent<RectTransform>();
	
	}

	void FixedUpdate()
	{
		if(rt.rect != currentRect)
		{
			currentRect = rt.rect;
			isActive = true;
			if(GetComponent<UnityEngine.UI.VerticalLayoutGroup>() != null)
			{
				GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled = true;
			}
			if(GetComponent<UnityEngine.UI.HorizontalLayoutGroup>() != null)
			{
				GetComponent<UnityEngine.UI.HorizontalLayoutGroup>().enabled = true;
			}
		}
		else if(isActive == true)
		{
			if(GetComponent<UnityEngine.UI.VerticalLayoutGroup>() != null)
			{
				GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled = false;
			}
			if(GetComponent<UnityEngine.UI.HorizontalLayoutGroup>() != null)
			{
				GetComponent<UnityEngine.UI.HorizontalLayoutGroup>().enabled = false;
			}
			isActive = false;
		}
	}
}
