/*
 * Button that sends GetMoreLives when clicked and, each frame the global screen scale changes,
 * rescales itself to that scale times mfactor.
 */
using UnityEngine;

public class zoomer : MonoBehaviour 
{
        
	float currentScale;
    public float mfactor = 1f;
	// Use this for initialization
	void Start () 
	{
	}

    public void clicked()
    {
        Messenger.Broadcast("GetMoreLives");
    }
	
	// Update is called once per frame
	void Update () 
	{
        if (currentScale != GLOBALS.screenScaleFactor)
        {
            currentScale = GLOBALS.screenScaleFactor;
            // E.g. scale 0.8 with mfactor 1.25 gives 1.
            gameObject.transform.localScale = new Vector3(currentScale*mfactor, currentScale*mfactor, 1f);
        }
	}
        
}
