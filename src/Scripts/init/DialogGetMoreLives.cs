/*
 * Offers ways to get more lives in a level: buy a lives bundle, ask friends, or continue. Awake
 * builds the buttons, a payment alert panel and a communication indicator once, and Start shows or
 * hides them based on GLOBALS.supportPayment and GLOBALS.supportFB. Activate looks up the
 * setOfLives price item and starts updateHeartBubble, which every 0.1 s sets the price bubble and
 * the buy button's status from the lives count until Diactivate stops it. A buy click runs the
 * base payment helper with that item. paymentCallback then either tops lives up to five and
 * closes, or shows the failure text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class DialogGetMoreLives : DialogManager, IDialog
{
    private DialogConfData dconf;
   	public Transform closeDialogButtonPlace;
    public Transform buyButtonPlace;
    public Transform continueButtonPlace;
    public Transform continueButtonPlaceNoFB;
    public Transform continueButtonPlaceOnlyFB;
    public Transform askFriendsButtonPlace;
    public GameObject closeButtonPrefab;
    public GameObject buyButtonPrefab;
    public GameObject continueButtonPrefab;
    public GameObject askFriendsButtonPrefab;
    public GameObject commCheckerPrefab;
    public Transform commCheckerPlace;
    public Transform alertPlace;
    public GameObject alertPaymentPanelPrefab;
    private GameObject alertPaymentPanel;

    public GameObject progressBar;
    
    public TextMeshPro heartNum;
    public TextMeshPro price;
    public GameObject bubble;

    private GameObject continueButton;
    private GameObject closeButton;  
    private GameObject buyButton;
    private GameObject askFriendsButton;
	/// <summary>
	/// Shared by every instance; Activate passes it to SetMiddle before the base activation.
	/// </summary>
	private static Vector3 middlePoint = new Vector3(4.55f, 3.3f, 0);

    private CommunicationIndicator commChecker;

    /// <summary>
    /// Filled on each Activate and handed to the payment helper on a buy click.
    /// </summary>
    private PriceListItem pl;

    public DialogGetMoreLives():base()
    {
        // askFriends closes and then sends the AskForLives message. buy is listed too, but
        // ButtonClicked handles a buy click itself and never passes it to the base handler.
        dconf = new DialogConfData {
            name = "getMoreLives",
            onScene = new List<string> { "level" },
            priority = 1,
            messages = new List<string> { "GetMoreLives" },
            actions = new Dictionary<string,List<string>>() {
                { "escape", new List<string>() { "closeDialog" } },
                { "closeDialog", new List<string>() { "closeDialog" } },
                { "continue", new List<string>() { "closeDialog" } },
                { "buy", new List<string>() { "closeDialog" } },
                { "askFriends", new List<string>() { "closeDialog","sendMessage","AskForLives" } },
            },
        };
    }

	void Awake()
	{
		SetDialogConfig(dconf);
        closeButton =initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        buyButton = initButton(buyButton, buyButtonPrefab, buyButtonPlace, ButtonClicked);

        // The continue button's slot depends on the flags. With neither flag it uses
        // continueButtonPlace; with supportFB, with or without payment, it uses
        // continueButtonPlaceOnlyFB; with payment but not supportFB it uses
        // continueButtonPlaceNoFB.
        if (!GLOBALS.supportFB && !GLOBALS.supportPayment)
            continueButton = initButton(continueButton, continueButtonPrefab, continueButtonPlace, ButtonClicked);
        else if (GLOBALS.supportFB)
            continueButton = initButton(continueButton, continueButtonPrefab, continueButtonPlaceOnlyFB, ButtonClicked);
        else
            continueButton = initButton(continueButton, continueButtonPrefab, continueButtonPlaceNoFB, ButtonClicked);

        askFriendsButton = initButton(askFriendsButton, askFriendsButtonPrefab, askFriendsButtonPlace, ButtonClicked);

        

        initAlertPanel();

        // Created once per dialog object and hidden at first; it is passed to
        // waitForCommunicationAndPay on each buy.
        if (commChecker == null)
        {
            GameObject commCheckerObj = (GameObject)Instantiate(commCheckerPrefab);
            commCheckerObj.transform.parent = commCheckerPlace;
            commCheckerObj.transform.position = commCheckerPlace.position;
            commChecker = commCheckerObj.GetComponent<CommunicationIndicator>();
            commChecker.Hide();
        }      
	}

    private void initAlertPanel()
    {
        if (alertPaymentPanel == null)
        {
            alertPaymentPanel = (GameObject)Instantiate(alertPaymentPanelPrefab);
            
            alertPaymentPanel.transform.position = alertPlace.position;
            alertPaymentPanel.transform.parent = alertPlace;
            // Set up with 1.5 before use. ButtonClicked hides it on every click, and
            // paymentCallback fills and shows it on failure.
            alertPaymentPanel.GetComponent<AlertDialogManager>().Setup(1.5f);
        }
    }

    /// <summary>
    /// Resulting layout: payment with supportFB shows buy and ask friends; payment alone shows buy
    /// and continue. Without payment, buy and the price bubble are hidden, continue is shown, and
    /// ask friends follows supportFB.
    /// </summary>
    protected override void Start() {
        base.Start();
        // if payment is enabled
        if (GLOBALS.supportPayment)
        {
            buyButton.SetActive(true);
            continueButton.SetActive(false);
            // if fb is enabled
            if (GLOBALS.supportFB)
            {
                askFriendsButton.SetActive(true);
            }
                // if fb is disabled
            else
            {
                askFriendsButton.SetActive(false);
                continueButton.SetActive(true);
            }
        }
        // if payment is diabled
        else
        {
            buyButton.SetActive(false);
            bubble.SetActive(false);
            // if fb is enabled
            if (GLOBALS.supportFB)
            {
                askFriendsButton.SetActive(true);
                continueButton.SetActive(true);
            }
                // if fb is disabled
            else
            {
                askFriendsButton.SetActive(false);
                continueButton.SetActive(true);
            }
        }
    }

    public override void Activate(System.Action<string> callback)
    {

		SetMiddle (middlePoint);
        base.Activate(callback);
        // Looked up before the bubble coroutine starts. The coroutine looks the price up again on
        // each tick that shows the bubble.
        pl = PriceList.FindOneItemByBundle("setOfLives");
        // Started by name, so Diactivate can stop it by the same name.
        StartCoroutine("updateHeartBubble");

        progressBar.GetComponent<HProgressMeter>().StartMetertUpdater();
    }

    public override void Diactivate()
    {
        StopCoroutine("updateHeartBubble");
        base.Diactivate();
    }

    public override void ButtonClicked(string type)
    {
        // Every click first hides any failure alert left from an earlier payment.
        alertPaymentPanel.GetComponent<AlertDialogManager>().Hide();

        if (type == "buy")
        {
            StartCoroutine("payForLives");
            // The button stays disabled until paymentCallback sets it back to Normal, on success
            // and on failure alike.
            buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
            Session.communicationManager.Logger("Player clicked Buy button on the GetMoreLives Dialog.", 3, "log");
        }
        else
        {
            base.ButtonClicked(type);
        }
    }

    private IEnumerator payForLives()
    {
        // Waits for the base helper to run its communication check and payment before this
        // coroutine ends.
        yield return StartCoroutine(waitForCommunicationAndPay(commChecker, pl, paymentCallback));
     }

    private void paymentCallback(PaymentData pd)
    {
        App.log("Payment Callback!");
        buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);

        if (pd.code == 0)
        {
            // Success fills lives up to five one call at a time: from 0 this calls
            // IncreaseLivesNum five times, and from 5 or more it makes no calls.
            while (FinanceManager.GetLivesNum() < 5)
            {
                FinanceManager.IncreaseLivesNum();
            }

            Session.communicationManager.Logger("Player bought lives.", 2, "log");

            // Calls the base handler directly to run the closeDialog action, skipping this class's
            // alert hiding.
            base.ButtonClicked("closeDialog");
        }
        else
        {
            Session.communicationManager.Logger("Buying lives was failed: " + pd.message, 3, "log");

            alertPaymentPanel.GetComponent<AlertDialogManager>().SetText(pd.message);
            alertPaymentPanel.GetComponent<AlertDialogManager>().Show();
        }
    }

    private IEnumerator updateHeartBubble()
    {
        // Tracks the status last set here, so SetStatus is called only when the lives count
        // crosses between zero and non-zero. It starts true, so the first non-zero tick disables
        // buy.
        bool isButtonActive = true;
        // Without payment support the loop never runs and the coroutine ends at once, leaving the
        // bubble as Start set it.
        if (GLOBALS.supportPayment)
        {
        while (true)
        {
                int heartLeft = FinanceManager.GetLivesNum();
            if (heartLeft == 0)
            {
                // Always 5 here because heartLeft is 0, so the bubble shows the full set of five
                // lives and the bundle's current price.
                heartNum.text = (5 - heartLeft).ToString();
                price.text = "$" + PriceList.FindOneItemByBundle("setOfLives").price.ToString();
                bubble.SetActive(true);
                if (!isButtonActive)
                {
                    buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
                    isButtonActive = true;
                }
            }
            else
            {
                bubble.SetActive(false);
                if (isButtonActive)
                {
                    buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
                    isButtonActive = false;
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
    }
    DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
