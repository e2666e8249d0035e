/*
 * Dialog on the map that decides whether the player may move past the current episode. On
 * activation it reads the passed block count and the block's star total from storage and checks
 * three star thresholds. Each unmet threshold can be filled by a friend who helped. With all three
 * slots filled, Continue is offered; otherwise the buttons shown depend on Facebook and payment
 * support. A coroutine keeps a countdown to the free pass up to date. Continue, or a successful
 * payment, advances the stored block, clears the helpers, reloads the map and closes the dialog.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TMPro;

public class DialogNextEpisodePass : DialogManager, IDialog {
	
	/// <summary>
	/// Each button type maps to a list of named steps; "continue" maps to an empty list because
	/// ButtonClicked below handles it without reaching the base callback.
	/// </summary>
	private DialogConfData dconf = new DialogConfData{
		name = "nextEpisodePass",
		onScene = new List<string>{"map"},
		priority = 1,	
		messages = new List<string>{"NextEpisodePass"},
		actions = new Dictionary<string, List<string>>{
			{"askFriends", new List<string>{"closeDialog", "sendMessage", "AskForPass"}},
			{"quit", new List<string>{"closeDialog"}},
			{"escape", new List<string>{"closeDialog"}},
			{"closeDialog", new List<string>{"closeDialog"}},
			{"continue", new List<string>{}}
		},
	};

	public TextMeshPro timeToPassLabel;
	public TextMeshPro timeToPass;
	public GameObject noConnection;

	/// <summary>
	/// Applied in Activate through SetMiddle before base.Activate, so the pop-up tween moves the
	/// dialog here instead of to the base default.
	/// </summary>
	private static Vector3 middlePoint = new Vector3(4.55f, 3.3f, 0);
	
	public GameObject[] BurrelFull;
	public GameObject[] BurrelStar;
	public GameObject[] BurrelEmpty;
	public GameObject[] PhotoStub;
	public GameObject[] StarFull;
	public GameObject[] StarEmpty;
	public TextMeshPro[] labels;
	
	public GameObject closeButtonPrefab;
	public Transform closeDialogButtonPlace;

	public GameObject askFriendsPrefab;
	public Transform askFriendsButtonPlace;

	public GameObject buyPrefab;
	public Transform buyButtonPlace;

	public GameObject continuePrefab;
	public Transform continueButtonPlace;

	public GameObject quitPrefab;
	public Transform quitButtonPlace;
	public Transform quitButtonPlaceOnlyPayment;
	public Transform quitButtonPlaceOnlyFB;

	public GameObject commCheckerPrefab;
	public Transform commCheckerPlace;

	public GameObject buyBubble;

	public TextMeshPro MessageMiss;
	public TextMeshPro MessageDone;
	public TextMeshPro BuyPrice;

	public Transform alertPlace;
	public GameObject alertPaymentPanelPrefab;
	private GameObject alertPaymentPanel;
	
	private bool passIsAvailable;

	private GameObject closeButton;
	private GameObject quitButton;
	private GameObject buyButton;
	private GameObject continueButton;
	private GameObject askButton;
	private CommunicationIndicator commChecker;

	private PriceListItem pl;

	private void Awake(){
		SetDialogConfig (dconf);
		// All setup is skipped when closeButtonPrefab is unassigned. Every button routes into this
		// class's ButtonClicked override.
		if(closeButtonPrefab != null){
			closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
			buyButton = initButton(buyButton, buyPrefab, buyButtonPlace, ButtonClicked);
			askButton = initButton(askButton, askFriendsPrefab, askFriendsButtonPlace, ButtonClicked);
			continueButton = initButton(continueButton, continuePrefab, continueButtonPlace, ButtonClicked);

			// Payment support takes precedence over Facebook in choosing where the quit button
			// sits.
			if(GLOBALS.supportPayment){
				quitButton = initButton(quitButton, quitPrefab, quitButtonPlaceOnlyPayment, ButtonClicked);	
			}else if(GLOBALS.supportFB){
				quitButton = initButton(quitButton, quitPrefab, quitButtonPlaceOnlyFB, ButtonClicked);				
			}else{
				quitButton = initButton(quitButton, quitPrefab, quitButtonPlace, ButtonClicked);
			}

			initAlertPanel ();

			// The indicator starts hidden; waitForCommunicationAndPay shows it only while the
			// device is offline.
			if (commChecker == null) {
				GameObject obj = (GameObject)Instantiate (commCheckerPrefab);
				obj.transform.parent = commCheckerPlace;
				obj.transform.position = commCheckerPlace.position;
				commChecker = obj.GetComponent<CommunicationIndicator> ();
				commChecker.Hide ();
			}
		}
	}

	protected override void Start () {
		base.Start ();

		if (!GLOBALS.supportPayment) {
			buyBubble.SetActive(false);
		}
	}

	void initAlertPanel(){
		if(alertPaymentPanel == null){
			alertPaymentPanel = (GameObject)Instantiate(alertPaymentPanelPrefab);
			alertPaymentPanel.transform.position = alertPlace.position;
			alertPaymentPanel.transform.parent = alertPlace;
			alertPaymentPanel.GetComponent<AlertDialogManager>().Setup(1.5f);
		}
	}
	
	public override void Activate (Action<string> callback)	{
		SetMiddle(middlePoint);
		base.Activate (callback);
		initDialogContent ();
	}
	
	void initDialogContent(){
		// Resets every slot, button and message first, so reopening the dialog doesn't keep the
		// previous state.
		hideAll();
		passIsAvailable = false;
		
		int fullStars = 0;
		
		int block = StorageManager.GetInstance().GetPassedBlocks();
		int blockStars = StorageManager.GetInstance().GetBlockStarsNum(block);
		List<int> levels;
		// Blocks without their own thresholds use the defaults; either list needs at least three
		// entries for the loop below.
		if(GLOBALS.episodeStars.ContainsKey(block)){
			levels = GLOBALS.episodeStars[block];
		}else{
			levels = GLOBALS.episodeStarsDefault;
		}
		int picIterator = 0;
		List<string> passHelpers = StorageManager.GetInstance().GetPassHelpers();
		
		for(int i = 0; i < 3; i++){
			labels[i].text = levels[i] + "/60";

			// Example: with 40 stars and thresholds 20/40/60, slots 0 and 1 are filled by stars.
			// Slot 2 takes the first unused helper if there is one, which brings fullStars to 3.
			// Helpers are consumed in order, one per unmet threshold.
			if(blockStars >= levels[i]){
				StarFull[i].SetActive(true);
				BurrelFull[i].SetActive(true);
				fullStars ++;
			}else{
				StarEmpty[i].SetActive(true);
				bool isHelper = false;
				if(passHelpers.Count > picIterator){
					isHelper = true;
				}
				if(isHelper){
					BurrelFull[i].SetActive(true);
					BurrelStar[i].SetActive(false);

					StartCoroutine(showPicture(PhotoStub[i], passHelpers[picIterator]));									
					picIterator ++;
					fullStars ++;
				}else{
					BurrelEmpty[i].SetActive(true);
				}
			}

		}
		
		// Four cases: with Facebook and payment, ask and buy are shown and quit is hidden; with
		// Facebook only, ask and quit; with payment only, buy and quit; with neither, only quit.
		if(fullStars < 3){
			if(GLOBALS.supportFB){
				if(GLOBALS.supportPayment){
					MessageMiss.text = App.text("pass_to_the_next_episode_missing");
					
					askButton.SetActive(true);
					
					buyButton.SetActive(true);
					buyBubble.SetActive(true);
					quitButton.SetActive(false);
					
					// The "pass" item is kept in pl because payForPass charges it later.
					pl = PriceList.FindOneItemByBundle("pass");
					double price = pl.price;
					BuyPrice.text = "$" + price.ToString();
				}else{
					MessageMiss.text = App.text("pass_to_the_next_episode_missing_onlyfb");
					
					askButton.SetActive(true);
					
					buyButton.SetActive(false);
					buyBubble.SetActive(false);
					quitButton.SetActive(true);
				}
			}else{
				if(GLOBALS.supportPayment){
					MessageMiss.text = App.text("pass_to_the_next_episode_missing_onlypayment");
					askButton.SetActive(false);
					
					buyButton.SetActive(true);
					buyBubble.SetActive(true);
					quitButton.SetActive(true);
					
					pl = PriceList.FindOneItemByBundle("pass");
					double price = pl.price;
					BuyPrice.text = "$" + price.ToString();
				}else{
					MessageMiss.text = App.text("pass_to_the_next_episode_missing_noFB");
					
					quitButton.SetActive(true);
					buyButton.SetActive(false);
				}
			}
		}else{
			MessageDone.text = App.text("pass_to_the_next_episode_done");
			
			buyButton.SetActive(false);
			quitButton.SetActive(false);
			
			continueButton.SetActive(true);

			passIsAvailable = true;
		}

		// Started after passIsAvailable is set, since that flag decides whether the coroutine
		// stops at once.
		StartCoroutine ("refreshWaitTime");
	}

	IEnumerator refreshWaitTime(){
		while (true) {
			if(passIsAvailable){
				timeToPass.gameObject.SetActive(false);
				timeToPassLabel.gameObject.SetActive(false);				
				noConnection.SetActive(false);
				yield break;
			}else{
				timeToPass.gameObject.SetActive(true);
				timeToPassLabel.gameObject.SetActive(true);
				// When offline, or when secondsToPass is -1, it shows "????" and checks again each
				// second; with a known value it redraws every 6 seconds (5 plus 1).
				if (!CommunicationManager.IsConnected () || Session.secondsToPass == -1) {
					noConnection.SetActive (true);
					timeToPass.text = "????";
				} else {
					noConnection.SetActive (false);
					timeToPass.text = CalculateTimeToPass ();
					yield return new WaitForSeconds (5);
				}
			}
			yield return new WaitForSeconds (1);
		}
	}

	/// <summary>
	/// Example: 95400 s gives 1 day, leaving 9000 s, which gives 2 hours and leaves 1800 s. That is
	/// not above 1800, so the result is "1d 2h 0m". 3000 s gives "30m" and 1000 s gives "less than
	/// 30m".
	/// </summary>
	string CalculateTimeToPass(){
		string diff = string.Empty;
		int diffInSeconds = Session.secondsToPass;
		int days = diffInSeconds / 86400;
		if (days > 0) {
			diff = days + "d ";
		}
		diffInSeconds = diffInSeconds - days*86400;
		int hours = diffInSeconds / 3600;
		if (hours > 0) {
			diff = diff + hours + "h ";
		}
		diffInSeconds = diffInSeconds - hours*3600;
		if (diffInSeconds > 1800) {
			diff = diff + "30m";
		} else {
			if (diff == string.Empty) {
				diff = "less than 30m";
			} else {
				diff = diff + "0m";
			}
		}
		return diff;
	}
	
	IEnumerator showPicture(GameObject stub, string helper){
		stub.SetActive(true);
		// Waits while in standalone mode, then polls every 0.1 s until the helper's profile
		// picture is cached, logging the cache size on each poll.
		while (CommunicationManager.IsStandAlone ()) {
			yield return new WaitForSeconds (0.1f);
		}
		while (!Session.profilePic.ContainsKey(helper)) {
			yield return new WaitForSeconds (0.1f);
			App.log (Session.profilePic.Count.ToString ());
		}
		stub.GetComponent<SpriteRenderer> ().sprite = Session.profilePic [helper];
	}
	
	private void hideAll(){
		for(int i = 0; i < 3; i++){
			BurrelFull[i].SetActive(false);
			BurrelEmpty[i].SetActive(false);
			StarFull[i].SetActive(false);
			StarEmpty[i].SetActive(false);
			PhotoStub[i].SetActive(false);
		}
		continueButton.SetActive(false);
		askButton.SetActive(false);
		buyBubble.SetActive(false);
		
		MessageMiss.text = string.Empty;
		MessageDone.text = string.Empty;
	}
	
	public override void Diactivate (){
		base.Diactivate ();
	}
	
	public override void ButtonClicked (string type){ 
		// Any button press first hides an open payment alert.
		alertPaymentPanel.GetComponent<AlertDialogManager> ().Hide ();
		if(type == "continue"){
			switchToNextBlock();
		}else if(type == "buy"){
			Session.communicationManager.Logger("Player clicked Buy button on the NextEpisode Dialog.",3,"log",string.Empty);
			// Disabled so it can't start a second payment; paymentCallback re-enables it whatever
			// the result.
			buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
			StartCoroutine("payForPass");
		}else{
			base.ButtonClicked(type);	
		}
	}
	
	IEnumerator payForPass(){
		yield return StartCoroutine (waitForCommunicationAndPay (commChecker, pl, paymentCallback));
	}

	void paymentCallback(PaymentData pd){
		App.log ("Payment Callback!");
		buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
		// Code 0 advances to the next block; 999 only closes the dialog; any other code shows
		// pd.message in the alert panel.
		if (pd.code == 0) {
			switchToNextBlock ();
			Session.communicationManager.Logger ("Player bought a pass to the next Episode.", 2, "log", string.Empty);
		}else if (pd.code == 999) {
			base.ButtonClicked ("closeDialog");
		} else {
			Session.communicationManager.Logger ("Buying a pass to the next episode was failed: " + pd.message, 3, "log", string.Empty);
			alertPaymentPanel.GetComponent<AlertDialogManager> ().SetText (pd.message);
			alertPaymentPanel.GetComponent<AlertDialogManager> ().Show ();
		}
	}

	void switchToNextBlock(){
		int block = StorageManager.GetInstance().GetPassedBlocks();
		block ++;
		// Stores the incremented block count and clears the helpers, so the next block starts with
		// none.
		StorageManager.GetInstance().SetPassedBlocks(block);
		StorageManager.GetInstance().ResetPassHelpers();
		Messenger.Broadcast("ReloadMap");
		// Goes through the base method so that "closeDialog" reaches the stored callback rather
		// than this class's override.
		base.ButtonClicked("closeDialog");
	}
	
	/// <summary>
	/// The explicit IDialog member forwards to the base method, which stamps this object into the
	/// config.
	/// </summary>
	DialogConfData IDialog.GetDialogConfig(){
		return GetDialogConfig();
	}
}
