/*
 * Scales this panel to GLOBALS.screenScaleFactor and, whenever the scale changes, moves it
 * vertically by a factor derived from the screen aspect ratio.
 */
using UnityEngine;

public class LowerPanelManager : MonoBehaviour {
    private Vector3 localPositionOrigin;
    private float currentScale;
    // Use this for initialization
    void Start () 
    {
        localPositionOrigin = GetComponent<RectTransform>().anchoredPosition;
    
    }
	
	// Update is called once per frame
    void FixedUpdate()
    {
        if(currentScale != GLOBALS.screenScaleFactor)
        {
            float screenFactor = 1f*Screen.height/Screen.width;
            // A height/width ratio strictly between 1.5 and 1.66 adds (ratio - 1.5) × 10: height
            // 960 and width 600 (ratio 1.6) with scale 1 give 2, doubling the origin's y.
            float paddingBlockMargin = (screenFactor > 1.5f) && (screenFactor < 1.66f) ? GLOBALS.screenScaleFactor + (screenFactor - 1.5f)*10f : GLOBALS.screenScaleFactor;
            Vector3 v = new Vector3(localPositionOrigin.x, localPositionOrigin.y*paddingBlockMargin, localPositionOrigin.z);
            GetComponent<RectTransform>().anchoredPosition = v;
            currentScale = GLOBALS.screenScaleFactor;
            gameObject.transform.localScale = new Vector3(currentScale, currentScale, 1f);
        }
    }
}
