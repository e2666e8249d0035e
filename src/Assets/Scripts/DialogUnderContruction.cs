using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

public class DialogUnderContruction: HelpDialogManager {

	public TextMeshProUGUI note;
	Action<string> dialogCallback;

    private DialogConfData dconf;
    private void Awake()
	{
		SetDialogConfig(dconf);
        note.text = App.text("level_unnder_constuction");
    }

    public DialogUnderContruction()
	{
        dconf = new DialogConfData
        {
           name = "underConstruction",
           onScene = new List<string>() {"level"},
           priority = 1,
           messages = new List<string>() {"LevelUnderConstruction"},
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
                 "visit", 
                  new List<string>()
				  {
                      "closeDialog",
                      "softSwitchToMap"
				  }
              },
		   }
        };
	}

	public void buttonClick(string name)
	{
		if (name == "visit")
		{
			string js = "window.top.location.href = 'https://community.example/groups/puzzle-players/';";
#if UNITY_WEBGL
			Application.ExternalEval(js);
#endif
		}
		dialogCallback(name);
	}    

	public override void Activate(Action<string> callback)
	{
		base.Activate(callback);
		dialogCallback = callback;
        gameObject.SetActive(true);
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        gameObject.transform.localScale = new Vector3 (0, 0, 1);
        StartCoroutine("showHelpDialog");
    }

    
    public override void Diactivate()
    {
        base.Diactivate();
        gameObject.SetActive(false);
    }

}
