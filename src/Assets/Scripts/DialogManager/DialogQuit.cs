/*
 * Asks the player to confirm leaving a level: playOn and escape only close the dialog, while quit
 * closes it and then sends GiveUp. Awake registers that config, builds the close, playOn and quit
 * buttons wired to ButtonClicked, and sets the warning text. Start, Activate and ButtonClicked add
 * nothing beyond the base behaviour.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

public class DialogQuit : DialogManager, IDialog {

	private DialogConfData dconf = new DialogConfData{
		name = "quit",
		onScene = new List<string>{"level"},
		priority = 1,	
		messages = new List<string>{"QuitLevel"},
		actions = new Dictionary<string, List<string>>{
			{"playOn", new List<string>{"closeDialog"}},
			{"escape", new List<string>{"closeDialog"}},
			{"quit", new List<string>{"closeDialog","sendMessage", "GiveUp"}}
		},
	};
	
	public Transform closeDialogButtonPlace;
	public Transform playOnButtonPlace;
	public Transform quitButtonPlace;

	public GameObject closeButtonPrefab;
	public GameObject playOnButtonPrefab;
	public GameObject quitButtonPrefab;

	public TextMeshPro info;
	
	private GameObject closeButton;
	private GameObject playOnButton;
	private GameObject quitButton;

	private PriceListItem pl;

	private void Awake(){
		SetDialogConfig (dconf);
		closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
		playOnButton = initButton(playOnButton, playOnButtonPrefab, playOnButtonPlace, ButtonClicked);
		quitButton = initButton(quitButton, quitButtonPrefab, quitButtonPlace, ButtonClicked);

		info.text = App.text ("quit_dialog_warning");
	}

	protected override void Start () {
		base.Start ();
	}
	
	public override void Activate (Action<string> callback)	{	
		base.Activate (callback);
	}

	/// <summary>
	/// All three buttons created in Awake report here, and every type goes to the base unchanged.
	/// </summary>
	public override void ButtonClicked (string type){
		base.ButtonClicked(type);
	}
	
	DialogConfData IDialog.GetDialogConfig(){
		return GetDialogConfig();
	}
}
