/*
 * Shows a help dialog in the level scene. The constructor builds its configuration and Awake
 * passes it to SetDialogConfig. Activate stores the caller's callback, shows the dialog at zero
 * scale and starts the showHelpDialog coroutine by name, and buttonClick forwards each click to
 * that callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class DialogRecordingUnlock: HelpDialogManager {


	Action<string> dialogCallback;
    private DialogConfData dconf;
    private void Awake()
	{
		// dconf is already set here because the constructor runs before Unity calls Awake.
		SetDialogConfig(dconf);
	}

    public DialogRecordingUnlock()
	{
        // The escape and continue actions run the same two steps: close the dialog, then call
        // softSwitchToMap.
        DialogConfData conf = new DialogConfData
        {
           name = "unlockVideoRecording",
           onScene = new List<string>() {"level"},
           priority = 1,
           messages = new List<string>() {"UnlockVideoRecording"},
           actions = new Dictionary<string, List<string>>()
		   {
              { 
                 "escape", 
                  new List<string>()
				  {
                      "closeDialog",
                      "softSwitchToMap"
				  }
              },
              { 
                 "continue", 
                  new List<string>()
				  {
                      "closeDialog",
                      "softSwitchToMap"
				  }
              },
		   }
        };
        dconf = conf;
	}

	public void buttonClick(string name)
	{
		// Activate must run first, because dialogCallback is only assigned there.
		dialogCallback(name);
	}    

	public override void Activate(Action<string> callback)
	{
		base.Activate(callback);
		dialogCallback = callback;
        gameObject.SetActive(true);
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        // The dialog starts collapsed on x and y, with z kept at 1, before showHelpDialog starts.
        gameObject.transform.localScale = new Vector3 (0, 0, 1);
        StartCoroutine("showHelpDialog");
        Sound.Play("winDialog", 1f);
	}

    IEnumerator winCorol()
	{
		yield return new WaitForSeconds(1.2f);
		Sound.Play("winDialog", 1f);
	}
    public override void Diactivate()
    {
        base.Diactivate();
        gameObject.SetActive(false);
    }

}
