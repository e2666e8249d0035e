/*
 * Holds the settings of one lottery wheel cell: a powerup id, its picture and its draw weight.
 */
using UnityEngine;

public class LotoCell : MonoBehaviour {
    public string powerupId;
    public GameObject powerupPic;
    public int factor = 1;

	// Use this for initialization
	void Start () {
	    
	}

    void init(GameObject pic) {
        
    }
	
	void Update () {
	
	}
}
