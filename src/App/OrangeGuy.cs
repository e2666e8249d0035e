/*
 * Keeps the body hidden from Awake until a LevelStarted message reports level 2, then shows it;
 * the listener is registered only while the component is enabled.
 */
using UnityEngine;

public class OrangeGuy : MonoBehaviour 
{
    public GameObject body;

    void Awake()
    {
        body.SetActive(false);
    }

    void OnEnable()
    {
        Messenger<int>.AddListener("LevelStarted", onLevelStarted);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener("LevelStarted", onLevelStarted);
    }

    void onLevelStarted( int levelNum  )
    {
        if(levelNum == 2)
        {
            body.SetActive(true);
        }
    }

    // Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
