/*
 * Shows a note on the level and map scenes that payment is in beta; its continue and escape
 * actions close the dialog and then run softSwitchToMap. Activate stores the caller's callback,
 * and buttonClick later forwards the pressed button's name to it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class DialogPaymentInBeta : HelpDialogManager {

	public Text note;
	
	private Action<string> dialogCallback;
	
	private DialogConfData dconf = new DialogConfData{
		name = "PaymentInBeta",
		onScene = new List<string>{"level", "map"},
		priority = 1,	
		messages = new List<string>{"PaymentInBeta"},
		actions = new Dictionary<string, List<string>>{
			{"escape", new List<string>{"closeDialog", "softSwitchToMap"}},
			{"continue", new List<string>{"closeDialog", "softSwitchToMap"}}
		},
	};
	
	private void Awake(){
		SetDialogConfig (dconf);
		note.text = App.text ("payment_in_beta");
	}
	
	public void buttonClick(string name){
		dialogCallback (name);
	}
	
	public override void Activate(Action<string> callback){
		base.Activate (callback);
		
		dialogCallback = callback;
		gameObject.SetActive(true);
		// Centred and shrunk to zero scale before the showHelpDialog coroutine is started by name.
		gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2(0f, 0f);
		gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
		StartCoroutine ("showHelpDialog");
	}
	
	public override void Diactivate(){
		base.Diactivate();
		gameObject.SetActive (false);
	}
}
