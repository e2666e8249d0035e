/*
 * Shows the bomb alert on the level scene and offers to buy extra moves. Awake registers the
 * dialog config and builds the buttons, the payment alert panel and a hidden communication
 * indicator. Start keeps either the payment buttons or the continue button, depending on
 * GLOBALS.supportPayment. Activate looks up the "bombMoves5" price item, which a later Buy click
 * pays for through a coroutine. paymentCallback either grants the powerup and closes the dialog,
 * or shows the error in the alert panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;

public class DialogBomb : DialogManager, IDialog
{
    DialogConfData dconf;

    public Transform closeDialogButtonPlace;
    public Transform buyButtonPlace;
    public Transform giveUpButtonPlace;
    public Transform continueButtonPlace;
    public GameObject closeButtonPrefab;
    public GameObject buyButtonPrefab;
    public GameObject giveUpButtonPrefab;
    public GameObject continueButtonPrefab;
    public GameObject commCheckerPrefab;
    public Transform commCheckerPlace;
    public TextMeshPro plusCoins;
    public TextMeshPro plusMoves;

    public GameObject paymentBubble;

    public TextMeshPro info;

    public Transform alertPlace;
    public GameObject alertPaymentPanelPrefab;
    GameObject alertPaymentPanel;

    GameObject closeButton;
    GameObject buyButton;
    GameObject giveUpButton;
    GameObject continueButton;

    CommunicationIndicator commChecker = null;

    public DialogBomb()
    {
        // The actions table maps button types to step lists. Continue, escape and giveUp share the
        // list ending in "BombGiveUp". "buy" is intercepted in ButtonClicked and never reaches the
        // base class.
        dconf = new DialogConfData
        {
            name = "bombAlert",
            onScene = new List<string>() { "level" },
            priority = 1,
            messages = new List<string>() { "BombAlert" },
            actions = new Dictionary<string, List<string>>() 
            { 
                { "closeDialog",  new List<string> { "closeDialog" } },
                { "continue",  new List<string> { "closeDialog", "sendMessage", "BombGiveUp" } },
                { "escape",  new List<string> { "closeDialog", "sendMessage", "BombGiveUp" } },
                { "giveUp",  new List<string> { "closeDialog", "sendMessage", "BombGiveUp" } },
                { "buy",  new List<string> { "closeDialog", "sendMessage"} }
            }
        };
    }

    void Awake()
    {
        // The config must be set before the buttons are created, since every button reports back
        // through ButtonClicked.
        SetDialogConfig(dconf);

        closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        buyButton = initButton(buyButton, buyButtonPrefab, buyButtonPlace, ButtonClicked);
        giveUpButton = initButton(giveUpButton, giveUpButtonPrefab, giveUpButtonPlace, ButtonClicked);
        continueButton = initButton(continueButton, continueButtonPrefab, continueButtonPlace, ButtonClicked);

        initAlertPanel();

        if (commChecker == null)
        {
            GameObject tmpObj = (GameObject)Instantiate(commCheckerPrefab);
            tmpObj.transform.parent = commCheckerPlace;
            tmpObj.transform.position = commCheckerPlace.position;

            commChecker = tmpObj.GetComponent<CommunicationIndicator>();
            commChecker.Hide();
        }
    }

    void initAlertPanel()
    {
        if (alertPaymentPanel == null)
        {
            alertPaymentPanel = (GameObject)Instantiate(alertPaymentPanelPrefab);

            alertPaymentPanel.transform.position = alertPlace.position;
            alertPaymentPanel.transform.SetParent(alertPlace);
            alertPaymentPanel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            AlertDialogManager ads = alertPaymentPanel.GetComponent<AlertDialogManager>();
            ads.Setup(1.5f);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Without payment support only the continue button stays visible. With it, the player
        // chooses between Buy and Give up.
        if (!GLOBALS.supportPayment)
        {
            giveUpButton.SetActive(false);
            buyButton.SetActive(false);
            paymentBubble.SetActive(false);
        }
        else
        {
            continueButton.SetActive(false);
        }
    }

    /// <summary>
    /// Set in Activate and read by the payment coroutine and its callback, so Activate must run
    /// before a Buy click.
    /// </summary>
    PriceListItem pl;

    public override void Activate(Action<string> callback) 
    {
        if (!GLOBALS.supportPayment)
        {
            info.text = App.text("bomb_explosure_info");
        }
        else
        {
            info.text = App.text("bomb_alert_warning");
        }

        pl = PriceList.FindOneItemByBundle("bombMoves5");
        // This throws if no price item has the bundle "bombMoves5".
        plusCoins.text = "$" + pl.price.ToString();
        plusMoves.text = App.text("moves_for_bomb", "num", pl.num.ToString());

		base.Activate(callback); 
	}

    public override void ButtonClicked(string type)
    {
        // Any click first hides a payment error left over from an earlier failed purchase.
        alertPaymentPanel.GetComponent<AlertDialogManager>().Hide();

        if (type == "buy")
        {
            Session.communicationManager.Logger("Player clicked Buy button on the BombAlert Dialog.", 3, "log", string.Empty);

            // The Buy button stays disabled until paymentCallback runs, which stops payments from
            // overlapping.
            buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
            // The coroutine is started by name, so renaming payForBomb breaks this call without a
            // compile error.
            StartCoroutine("payForBomb");
        }
        else
        {
            base.ButtonClicked(type);
        }
    }

    IEnumerator payForBomb()
    {
        yield return StartCoroutine(waitForCommunicationAndPay(commChecker, pl, paymentCallback));
    }


    /// <summary>
    /// The Buy button is re-enabled for both results. Code 0 means success; any other code keeps
    /// the dialog open and shows pd.message.
    /// </summary>
    void paymentCallback(PaymentData pd)
    {
        App.log("Payment Callback! code="+pd.code);

        buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);

        if (pd.code == 0)
        {
            Session.communicationManager.Logger("Player bought a pass on BombAlert Dialog.", 2, "log", string.Empty);

            // The powerup is broadcast with a null selection, unlike the board-targeted powerups.
            Messenger<PriceListItem, object>.Broadcast("AddPowerUp", pl, null);
            // The dialog closes through the "closeDialog" action, so no "BombGiveUp" step runs
            // after a successful purchase.
            base.ButtonClicked("closeDialog");
        }
        else
        {
            Session.communicationManager.Logger("Buying a pass on BombAlert was failed: " + pd.message, 3, "log", string.Empty);

            alertPaymentPanel.GetComponent<AlertDialogManager>().SetText(pd.message);
            alertPaymentPanel.GetComponent<AlertDialogManager>().Show();
        }
    }

    /// <summary>
    /// Explicit interface implementation that passes the call through to the base class's config
    /// getter.
    /// </summary>
    DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
