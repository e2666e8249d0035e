/*
 * Fades a sprite's alpha up toward 0.5 while active and down toward 0 while inactive, stepping
 * 0.02 every 0.02 seconds in a coroutine started from Start. Flag and opacity are static, so all
 * instances share them.
 */
using UnityEngine;
using System.Collections;

public class ShadowManager : MonoBehaviour {

    float min;
    float max = 0.5f;

    static bool _isActive;
    /// <summary>
    /// Also true while powerup mode is on, but the fade loop reads only the stored flag.
    /// </summary>
    public static bool IsActive { 
            get {
                return _isActive || ApplyPowerupManager.isPowerupModeOn;
            }
        set {
            _isActive = value; 
        }
    }

    static float currentOpacity = 0;

	// Use this for initialization
	void Start () {
        currentOpacity = 0.0f;
        _isActive = false;
        StartCoroutine("turningOpacity");
	}
	
	// Update is called once per frame
	void Update () {
        
	}

    public void Show() {
        _isActive = true;
    }

    public void Hide() {
        _isActive = false;
    }

    IEnumerator turningOpacity() {
        while (true) {
            if (_isActive) {
                // The check uses the previous value, so alpha can end one step past the cap, at
                // about 0.52.
                if (currentOpacity <= max)
                {
                    Color color = GetComponent<SpriteRenderer>().color;
                    currentOpacity = color.a + 0.02f;
                    GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, currentOpacity);
                }
            }
            else {
                if (currentOpacity > min) {
                    Color color = GetComponent<SpriteRenderer>().color;
                    currentOpacity = color.a - 0.02f;
                    GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, currentOpacity);
                }
            } 
            yield return new WaitForSeconds(0.02f);
        }
    }
}
