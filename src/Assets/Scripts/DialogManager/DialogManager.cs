/*
 * Base behaviour for pop-up dialogs. A subclass supplies its config and, if needed, its own centre
 * point. Activate stores the caller's callback, puts the object above the screen, enables it and
 * starts a coroutine that tweens it to the centre while scaling it up. Button presses go through
 * ButtonClicked to that callback. Diactivate drops the callback and animates the dialog away
 * before disabling it. Opening and closing are both reported to GA when an instance exists.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Constants;

public class DialogManager : MonoBehaviour {
	private DialogConfData conf;
	protected Action<string> actionCallback;
	private bool isActive;

	/// <summary>
	/// Target position for the pop-up tween; subclasses replace it through SetMiddle.
	/// </summary>
	private Vector3 middle = new Vector3(2.1f, 2.7f, 0f);
	
	// Use this for initialization
	protected virtual void Start () {
	
	}
	
	// Update is called once per frame
	protected virtual void Update () {
	
	}

	protected void SetMiddle(Vector3 m){
		middle = m;
	}

	protected void SetDialogConfig (DialogConfData dc) {
		conf = dc;
	}

	protected GameObject initButton(GameObject button, GameObject prefab, Transform place, Action<string> buttonCallback){
		// The button is created only when none exists yet, so calling this again with the stored
		// reference returns it unchanged instead of duplicating it.
		if (button == null) {
			button = (GameObject)Instantiate (prefab);
			button.transform.SetParent(place, false);
			button.transform.localPosition = new Vector3(0f, 0f, 0f);
			button.GetComponent<ControlButtonManager>().SetActionCallback(buttonCallback);

			button.GetComponent<ControlButtonManager>().IsDialogButton = true;
		}
		return button;
	}

	public DialogConfData GetDialogConfig(){
		// Stamps the owning object into the config before returning it, so SetDialogConfig must
		// have run first.
		conf.gameObject = gameObject;
		return conf;
	}
	
	public virtual void ButtonClicked(string type){		
		if (actionCallback != null) {
			actionCallback(type);
		}
	}

	public virtual void Activate(Action<string> dialogActionCallback){
		isActive = true;
		actionCallback = dialogActionCallback;
		this.gameObject.transform.position = new Vector3(2f, 9f, 0f);
		this.gameObject.SetActive (true);
		StartCoroutine ("popUp");

		Sound.Play("menu", 1f);

		GA ga = GA.getInstance();
		if (ga != null) {
			ga.OnDialogOpen(conf.name);
		}
	}

	public virtual void Diactivate(){
		actionCallback = null;		
		StartCoroutine ("popDown");

		GA ga = GA.getInstance();
		if (ga != null) {
			ga.OnDialogClose(conf.name);
		}
	}

	protected IEnumerator waitForCommunicationAndPay(CommunicationIndicator commChecker, PriceListItem pl, Action<PaymentData> paymentCallback){
		if (!CommunicationManager.IsConnected()) {
			commChecker.Show();
			commChecker.SetText (App.text ("comm_check_wifi"));
			// Polls every 0.1 s with no timeout, so payment waits as long as the device stays
			// offline.
			while (!CommunicationManager.IsConnected ()) { 
				yield return new WaitForSeconds (0.1f);
			}
			commChecker.Hide();
		}
		PaymentManager.GetInstance().Pay (pl, paymentCallback);
	}

	IEnumerator popUp (){
		yield return new WaitForSeconds(0.2f);
		HOTween.To(gameObject.transform, 1f, "position", new Vector3(middle.x, middle.y, 0), false, EaseType.EaseOutCubic, 0);
		HOTween.From(gameObject.transform, 1f, "localScale", new Vector3(0f, 0f, 1f));
		HOTween.To (gameObject.transform, 1f, "localScale", new Vector3(1f, 1f, 1f));
	}

	IEnumerator popDown (){
		// Cleared before the delay: if Activate runs again meanwhile, isActive turns true and the
		// check below leaves the object enabled.
		isActive = false;
		yield return new WaitForSeconds(0.2f);
		// On mobile screens the tween is skipped and the dialog is disabled right after the 0.2 s
		// delay.
		if(!GLOBALS.IsMobileScreen){
			HOTween.To(gameObject.transform, 1f, "position", new Vector3(2f, 9f, 0f));
			HOTween.To(gameObject.transform, 1f, "localScale", new Vector3(0f, 0f, 1f));
			yield return new WaitForSeconds(1f);
		}
		if (!isActive) {
			gameObject.SetActive (false);
		}
	}
}
