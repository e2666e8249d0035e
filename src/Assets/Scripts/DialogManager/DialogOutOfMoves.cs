/*
 * Shows the level's out-of-moves dialog, which offers to buy extra moves or give up and lists the
 * level targets still open. Awake builds the four buttons and a hidden payment alert. Start then
 * hides either the payment controls or the plain continue button, depending on
 * GLOBALS.supportPayment. Activate fills in the move price and the target shields before handing
 * over to the base dialog. A playOn click starts a payment with the price item chosen in Activate,
 * and paymentCallback either broadcasts the purchase and closes the dialog or shows the failure
 * text in the alert.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

public class DialogOutOfMoves : DialogManager, IDialog {

	/// <summary>
	/// Registered with the base in Awake. Each action key maps to the ordered steps it runs:
	/// continue, escape and giveUp all close the dialog and then send GiveUp, while closeDialog
	/// only closes it.
	/// </summary>
	private DialogConfData dconf = new DialogConfData{
		name = "outOfMoves",
		onScene = new List<string>{"level"},
		priority = 1,	
		messages = new List<string>{"OutOfMoves"},
		actions = new Dictionary<string, List<string>>{
			{"closeDialog", new List<string>{"closeDialog"}},
			{"continue", new List<string>{"closeDialog","sendMessage", "GiveUp"}},
			{"escape", new List<string>{"closeDialog", "sendMessage", "GiveUp"}},
			{"giveUp", new List<string>{"closeDialog", "sendMessage", "GiveUp"}}
		},
	};
	
	public Transform closeDialogButtonPlace;
	public Transform playOnButtonPlace;
	public Transform giveUpButtonPlace;
	public Transform continueButtonPlace;
	public Transform targetZonePlace;

	public GameObject closeButtonPrefab;
	public GameObject playOnButtonPrefab;
	public GameObject giveUpButtonPrefab;
	public GameObject continueButtonPrefab;
	public GameObject paymentBubble;

	public GameObject targetStarPrefab;
	public GameObject targetShildPrefab;
	
	public TextMeshPro plusMoves;
	public TextMeshPro plusCoins;

	public Transform alertPlace;
	public GameObject alertPaymentPanelPrefab;
	private GameObject alertPaymentPanel;
	
	private GameObject closeButton;
	private GameObject playOnButton;
	private GameObject giveUpButton;
	private GameObject continueButton;

	private LevelProgressData levelProgress;
	/// <summary>
	/// Price item picked in Activate from the attempt count. ButtonClicked and paymentCallback both
	/// read it, so Activate must run before any playOn click.
	/// </summary>
	private PriceListItem pl;

	private void Awake(){
		SetDialogConfig (dconf);
		closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
		playOnButton = initButton(playOnButton, playOnButtonPrefab, playOnButtonPlace, ButtonClicked);
		giveUpButton = initButton(giveUpButton, giveUpButtonPrefab, giveUpButtonPlace, ButtonClicked);
		continueButton = initButton(continueButton, continueButtonPrefab, continueButtonPlace, ButtonClicked);
		initAlertPanel ();
	}

	protected override void Start () {
		base.Start ();

		// Runs after Awake has created the buttons. With payments off, the buy and give-up
		// controls and the price bubble are hidden and only continue stays; with payments on,
		// continue is hidden instead.
		if (!GLOBALS.supportPayment) {
			giveUpButton.SetActive(false);
			playOnButton.SetActive(false);
			paymentBubble.SetActive(false);
		} else {
			continueButton.SetActive(false);
		}
	}

	void initAlertPanel(){
		// Created only once. The world position is set before parenting with worldPositionStays
		// true, so the panel stays on alertPlace, and the scale is then reset to 1.
		if(alertPaymentPanel == null){
			alertPaymentPanel = (GameObject)Instantiate(alertPaymentPanelPrefab);
			alertPaymentPanel.transform.position = alertPlace.position;
			alertPaymentPanel.transform.SetParent(alertPlace, true);
			alertPaymentPanel.transform.localScale = new Vector3(1f, 1f, 1f);
			alertPaymentPanel.GetComponent<AlertDialogManager>().Setup(1.5f);
		}
	}
	
	public override void Activate (Action<string> callback)	{	
		LevelProgressData progress = LevelManager.GetLevelProgressData ();
		int levelNum = LevelManager.GetLevelProgressData ().levelNum;
		LevelResult result = StorageManager.GetInstance ().GetLevelResult (levelNum);

		// The price depends on how many extensions were already taken, and the labels show that
		// item's price and move count.
		pl = FinanceManager.GetMovePriceForAttempt (progress.attemptsToExtend);
		App.log ("PL = " + pl.iosId);
		plusCoins.text = "$" + pl.price;
		plusMoves.text = App.text("moves_for_coins", "num", pl.num.ToString());

		Vector3 currentPosition = targetZonePlace.position;
		float yCoord = currentPosition.y;

		// The star layout is used only when no target has num above zero, e.g. nums {0, 0}; nums
		// {0, 3} instead draw one shield per target.
		bool shownStar = true;
		foreach (TargetData t in progress.targets) {
			if (t.num > 0) {
				shownStar = false;
			}
		}
		if (!shownStar) {
			foreach (TargetData t in progress.targets) {
				GameObject obj = (GameObject)Instantiate (targetShildPrefab);
				obj.transform.SetParent(targetZonePlace, false);
				obj.transform.position = new Vector3(currentPosition.x, yCoord, currentPosition.z);
				obj.transform.localScale = new Vector3(1f, 1f, 1f);

				string tip;				
				string str;
				// maxNum 1 picks the _single text and any other value _plural, giving keys such as
				// target_<type>_<kind>_single.
				if(t.maxNum == 1){
					str = "_single";
				}else{
					str = "_plural";
				}
				tip = App.text("target_" + t.type + "_" + t.kind + str, "num", t.maxNum.ToString());
				// When the type-specific key yields an empty string, the generic target_default
				// text with the same suffix is used.
				if(tip == string.Empty){
					tip = App.text("target_default" + str, "num", t.maxNum.ToString());
				}

				bool isFilled;
				// A target whose num has reached 0 is drawn filled.
				if(t.num == 0){
					isFilled = true;
				}else{
					isFilled = false;
				}
				obj.GetComponent<TargetShild>().ShowContent(t.prefab, tip, 1f, true, isFilled);

				// Each shield sits 0.7 below the previous one, so with a start y of 2, three
				// targets land at 2, 1.3 and 0.6.
				yCoord = yCoord - 0.7f;
			}
		} else {
			GameObject obj = (GameObject)Instantiate (targetShildPrefab);
			obj.transform.SetParent(targetZonePlace, false);
			obj.transform.position = new Vector3(currentPosition.x, yCoord, currentPosition.z);
			obj.transform.localScale = new Vector3(1f, 1f, 1f);

			string tip = App.text("target_star1", "num", progress.star1Score.ToString());
			obj.GetComponent<TargetShild> ().ShowContent (targetStarPrefab, tip, 1f, true, false);
		}

		Sound.Play("outofmoves", 1f);
		base.Activate (callback);
	}

	public override void ButtonClicked (string type){
		// Any click first hides a failure alert left over from an earlier payment.
		alertPaymentPanel.GetComponent<AlertDialogManager> ().Hide ();
		if (type == "playOn") {
			// The button stays disabled until paymentCallback resets it, so a second click cannot
			// start another Pay while one is pending.
			playOnButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
			Session.communicationManager.Logger("Player clicked PlayOn button on the OutOfMoves Dialog.",3,"log", string.Empty);
			PaymentManager.GetInstance().Pay(pl, paymentCallback);
		}else{
			base.ButtonClicked(type);	
		}
	}

	void paymentCallback(PaymentData pd){
		App.log ("Code = " + pd.code);
		playOnButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
		// Code 0 counts as success: the bought item goes out through the AddPowerUp message and
		// the dialog closes through the base closeDialog action. Any other code leaves the dialog
		// open and shows pd.message in the alert.
		if (pd.code == 0) {
			Messenger<PriceListItem,object>.Broadcast("AddPowerUp", pl, null);
			base.ButtonClicked("closeDialog");
			Session.communicationManager.Logger ("Player bought " + pl.num + "  moves.", 2, "log", string.Empty);
		} else {
			Session.communicationManager.Logger("Buying more moves was failed: " + pd.message,3,"log", string.Empty);
			alertPaymentPanel.GetComponent<AlertDialogManager>().SetText(pd.message);
			alertPaymentPanel.GetComponent<AlertDialogManager>().Show();
		}
	}
	
	/// <summary>
	/// Explicit IDialog member that forwards to the inherited config getter.
	/// </summary>
	DialogConfData IDialog.GetDialogConfig(){
		return GetDialogConfig();
	}
}
