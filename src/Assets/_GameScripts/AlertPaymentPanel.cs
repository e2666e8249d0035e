using UnityEngine;

public class AlertPaymentPanel : AlertDialogManager
{
    Vector3 rightScale = new Vector3(1, 1, 1);

    // Use this for initialization
	void Start () 
    {	
	}
	
	// Update is called once per frame
	void FixedUpdate ()
    {
        if (gameObject.transform.localScale != rightScale)
        {
            gameObject.transform.localScale = rightScale;
        }
	}
}
