/*
 * Pre-level dialog shown on the "LevelPicked" message. It shows the level number, the stars earned
 * and a stacked list of level targets, and offers play, close and a toggle for Everyplay video
 * recording. The constructor builds the dialog config, Awake registers it and creates the three
 * buttons, and Activate fills in the content each time the dialog is shown. ButtonClicked lets the
 * base class handle every button first, then either flips the stored recording setting for
 * "checker" or starts recording for "play".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DialogStartLevel : DialogManager, IDialog {

	public TextMeshPro levelLabel;
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public GameObject targetStarPrefab;
	public Transform closeDialogButtonPlace;
	public Transform playButtonPlace;
	public Transform checkerButtonPlace;
	public Transform targetZonePlace;
	public GameObject closeButtonPrefab;
	public GameObject playButtonPrefab;
	public GameObject targetShildPrefab;
	private GameObject closeButton;
	private GameObject playButton;
	private GameObject checkButton;
    public GameObject EveryPlayStuff;
    public GameObject CheckButtonPrefab;
    public GameObject RecordTriangle;
	private int levelNum;
	private LevelResult levelResult;
	private LevelProgressData levelProgress;

    /// <summary>
    /// Built in the constructor, which runs before Awake, so it is already set when SetDialogConfig
    /// receives it.
    /// </summary>
    private DialogConfData dconf;
    private void Awake()
	{
		SetDialogConfig(dconf);
		
		closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, this.ButtonClicked);
		playButton = initButton(playButton, playButtonPrefab, playButtonPlace, this.ButtonClicked);
        checkButton = initButton(checkButton, CheckButtonPrefab, checkerButtonPlace, this.ButtonClicked);
	    
	    // With Everyplay off, the check button and its related objects are hidden. Otherwise the
	    // button state and the triangle mirror the stored recording setting.
	    bool everyPlayEnabled = EveryPlayManager.isEveryPlayEnabled();
	    
	    if(everyPlayEnabled){
            if (StorageManager.GetInstance().IsRecordEnabled())
            {
                checkButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Selected);
                RecordTriangle.SetActive(true);
            } else {
                checkButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
                RecordTriangle.SetActive(false);
            }
        } else {
            EveryPlayStuff.SetActive(false);
            checkButton.SetActive(false);
        }
	}

    protected override void Start()
    {
        base.Start();
        if (GLOBALS.IsMobileScreen)
        {
            // On mobile screens the dialog's middle is moved to a fixed point.
            SetMiddle(new Vector3(3.3f, 2.85f, 0));
        }
    }

    public DialogStartLevel()
	{
        // In this config, "escape" closes the dialog and returns to the map. "play" closes it and
        // then broadcasts "PlayStarted" through the supervisor's sendMessage action.
        DialogConfData conf = new DialogConfData
        {
           name = "levelStart",
           onScene = new List<string>() {"level"},
           priority = 1,
           messages = new List<string>() {"LevelPicked"},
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
                 "play", 
                  new List<string>()
				  {
                      "closeDialog",
                      "sendMessage",
                      "PlayStarted"
				  }
              },
		   }
        };
        dconf = conf;
	}
	
	public override void Activate(Action<string> callback) {
		LevelProgressData levelProgressData = LevelManager.GetLevelProgressData ();
		int levelNum = LevelManager.GetLevelProgressData ().levelNum;
        levelLabel.text = levelNum.ToString();

		LevelResult levelResult = StorageManager.GetInstance().GetLevelResult(levelNum);

		// Each star is shown once the result reaches it: a result of 2 stars turns on star1 and
		// star2 and leaves star3 as it was.
		if (levelResult.stars > 0) {
			star1.SetActive(true);
		}

		if (levelResult.stars > 1) {
			star2.SetActive(true);
		}

		if (levelResult.stars > 2) {
			star3.SetActive(true);
		}

		Vector3 coords = targetZonePlace.position;

		// Target shields start at the zone's y and each next one sits 0.8 units lower, so three
		// targets land at y, y-0.8 and y-1.6.
		float deltaY = coords.y;

		if (levelProgressData.targets.Count > 0) {
        	foreach(TargetData td in levelProgressData.targets) {
        		
        		GameObject targetShild = (GameObject)Instantiate(targetShildPrefab);
        		targetShild.transform.parent = targetZonePlace;
        		targetShild.transform.position = new Vector3(coords.x, deltaY, coords.z);
        		targetShild.transform.localScale = new Vector3(1f, 1f, 1f);

        		string lable;

        		string plural;
        		if (td.num == 1) {
        			plural = "_single";
        		}  else {
        			plural = "_plural";
        		}
        		// The text key is built from type, kind and a count suffix. A num of 1 gives
        		// "_single", while any other num, zero included, gives "_plural"; num is passed in
        		// as the "num" value.
        		lable = App.text("target_" + td.type + "_" + td.kind + plural, "num", td.num.ToString ());
        		// When no text exists for that key, the generic default for the same suffix is
        		// used instead.
        		if (lable == string.Empty) {
        			lable = App.text("target_default" + plural, "num", td.num.ToString ());
        		}

        		targetShild.GetComponent<TargetShild>().ShowContent(td.prefab, lable);
        		deltaY -= 0.8f;
        	}
        } else {
    		// A level without targets gets a single shield that shows the one-star score with the
    		// star prefab.
    		GameObject targetShild = (GameObject)Instantiate(targetShildPrefab);
    		targetShild.transform.parent = targetZonePlace;
    		targetShild.transform.position = new Vector3(coords.x, deltaY, coords.z);
    		targetShild.transform.localScale = new Vector3(1f, 1f, 1f);
    		string lable = App.text("target_star1", "num", levelProgressData.star1Score.ToString ());

    		targetShild.GetComponent<TargetShild>().ShowContent(targetStarPrefab, lable);
        }
        
        // Cleared on every activation, before the base class shows the dialog.
        EveryPlayManager.RecordIsReady = false;
        
 		base.Activate(callback);
	}	

	public override void ButtonClicked(string type) {
        StorageManager sm = StorageManager.GetInstance();
		// Base handling runs first for every button type. The branches below only add recording
		// behaviour.
		base.ButtonClicked(type);        
		if (type == "checker") {
            if (sm.IsRecordEnabled())
            {
                sm.SetRecordEnabled(false);
                checkButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
                RecordTriangle.SetActive(false);
            } else {
                sm.SetRecordEnabled(true);
                checkButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Selected);
                RecordTriangle.SetActive(true);
            }    
        } else if (type == "play"){
            // Recording starts only when Everyplay is on and the stored recording setting is
            // enabled.
            if (EveryPlayManager.isEveryPlayEnabled() && StorageManager.GetInstance().IsRecordEnabled())
            {
                Everyplay.StartRecording();
            }
        }
	}
    /// <summary>
    /// Explicit interface implementation that forwards to the inherited GetDialogConfig.
    /// </summary>
    DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
