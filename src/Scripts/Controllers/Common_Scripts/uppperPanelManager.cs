/*
 * Scales this object to GLOBALS.screenScaleFactor, reapplying the scale only on FixedUpdate steps
 * where the factor has changed.
 */
using UnityEngine;

public class UppperPanelManager : MonoBehaviour 
{

	float currentScale;
	// Use this for initialization
	void Start () 
	{
	
	}

	void FixedUpdate()
	{
		if(currentScale != GLOBALS.screenScaleFactor)
		{
			currentScale = GLOBALS.screenScaleFactor;
			gameObject.transform.localScale = new Vector3(currentScale, currentScale, 1f);
		}
	}
}
