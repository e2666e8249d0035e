/*
 * Idle screen for the map: after seconds without touch or a left-click press, saveWatcher hides
 * MapUI and shows content; any such input restores MapUI and restarts the timer.
 */
using UnityEngine;
using System.Collections;

public class EnergySaver : MonoBehaviour 
{
    public GameObject MapUI;
    public GameObject content;
    public int seconds = 60;

    bool sleepMode;

    void Awake() 
    {
        content.SetActive(false);
    }

	// Use this for initialization
	void Start () 
    {
        StartCoroutine("saveWatcher");
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Runs every frame a finger is down, so a held touch keeps restarting the countdown.
        if(Input.touchCount != 0)
        {
            sleepModeOver();
        }
        else if (Input.GetMouseButtonDown(0))
        {
            sleepModeOver();
        }
	}

    IEnumerator saveWatcher()
    {
        yield return new WaitForSeconds(seconds);
        MapUI.SetActive(false);
        content.SetActive(true);
        sleepMode = true;
    }

    void sleepModeOver()
    {
        sleepMode = false;
        MapUI.SetActive(true);
        content.SetActive(false);
        StopAllCoroutines();
        StartCoroutine("saveWatcher");
    }
}
