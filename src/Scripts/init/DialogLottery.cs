/*
 * Runs the powerup lottery on the map scene. Activate clears both message panels and calls
 * showButtons. showButtons picks a warning, a free-spin offer or an out-of-tickets message, based
 * on how many powerups can still be added and on FinanceManager's ticket state. A spin click
 * starts the LotoRoller, and waitingForSpinEnds polls its spinning flag, then calls showButtons
 * again with the roller's win message as the text. Clicks hide the payment alert panel, and a
 * failed payment shows it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DialogLottery : DialogManager, IDialog
{
    private DialogConfData dconf;
    public LotoRoller lotoRoller;
    public TMPro.TextMeshPro message;
    public TMPro.TextMeshPro warningMessage;
    public GameObject WarningBG;
    public GameObject MessageBg;
    public GameObject closeButtonPrefab;
   	public Transform closeDialogButtonPlace;
    public GameObject buyPrefab;
    public Transform buyButtonPlace;
    public GameObject spinPrefab;
    public Transform spinButtonPlace;
    public GameObject quitPrefab;
    public Transform quitButtonPlace;

    public GameObject buyBubble;
    // payment stuff
    public Transform alertPlace;
    public GameObject alertPaymentPanelPrefab;

    public Transform commCheckerPlace;
    public GameObject commCheckerPrefab;

    private GameObject alertPaymentPanel;
    // payment stuff

    private GameObject closeButton;
    private GameObject quitButton;
    private GameObject buyButton;
    private GameObject spinButton;
    private GameObject continueButton;
    private GameObject askButton;

    private CommunicationIndicator commChecker;

    private PriceListItem pl;


    public DialogLottery():base()
    {
        dconf = new DialogConfData {
            name = "lottery",
            onScene = new List<string> { "map" },
            priority = 1,
            messages = new List<string> { "ShowLottery" },
            actions = new Dictionary<string,List<string>>() {
                { "quit", new List<string>() { "closeDialog" } },
                { "escape", new List<string>() { "closeDialog" } },
                { "closeDialog", new List<string>() { "closeDialog" } },
            },
        };
    }

	void Awake()
	{
		SetDialogConfig(dconf);

        // All buttons, the alert panel and the communication indicator are built only when
        // closeButtonPrefab is assigned; otherwise Awake only registers the config.
        if (closeButtonPrefab != null)
        {
        closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        spinButton = initButton(spinButton, spinPrefab, spinButtonPlace, ButtonClicked);
        quitButton = initButton(quitButton, quitPrefab, quitButtonPlace, ButtonClicked);
            
        

        initAlertPanel();

        if (commChecker == null) {
                GameObject commCheckerObj = (GameObject)UnityEngine.Object.Instantiate(commCheckerPrefab);
                commCheckerObj.transform.parent = commCheckerPlace;
                commCheckerObj.transform.position = commCheckerPlace.position;
                commChecker = commCheckerObj.GetComponent<CommunicationIndicator>();
                commChecker.Hide();
            }    
    }
	}

    protected override void Start() {
        base.Start();
        // if no payment
        if (!GLOBALS.supportPayment)
        {
            buyBubble.SetActive(false);
        }
    }

    private void initAlertPanel()
    {
        if (alertPaymentPanel == null)
        {
            alertPaymentPanel = (GameObject)UnityEngine.Object.Instantiate(alertPaymentPanelPrefab);

            alertPaymentPanel.transform.position = alertPlace.position;
            alertPaymentPanel.transform.parent = alertPlace;
            alertPaymentPanel.GetComponent<AlertDialogManager>().Setup(1.5f);
        }
    }

    /// <summary>
    /// Shared by every instance and passed to SetMiddle at the start of Activate.
    /// </summary>
    private static Vector3 middlePoint = new Vector3(4.55f, 3.3f, 0);
    public override void Activate(System.Action<string> callback)
    {
		SetMiddle (middlePoint);
        base.Activate(callback);
        initDialogContent();
        hideMessages();
        showButtons();
    }

    private void initDialogContent()
    {
    }

    /// <summary>
    /// A non-empty showmessage replaces the chosen branch's default text, but the branch is still
    /// chosen from the current state. Both texts are cleared and quit and spin hidden first. So
    /// when enough powerups can be added, no free ticket is available and LotoTicketsNum is above
    /// zero, no branch runs and the dialog shows no button and no text.
    /// </summary>
    private void showButtons(string showmessage = "")
    {
        message.text = "";
        warningMessage.text = "";
        quitButton.SetActive(false);
        spinButton.SetActive(false);

        // Too few addable powerups takes precedence over any ticket. For example, with 6 powerups
        // of which 3 can be added, the count is 3, below 4, so the warning and quit are shown.
        if (countPowerupAvailableForLoto() < 4)
        {
            showWarningMessage(showmessage != "" ? showmessage : App.text("too_many_powerups_for_lottery"));
            quitButton.SetActive(true);
        }
        else if (FinanceManager.IsFreeLotoTicketAvailable()) {
            showMessage(showmessage != "" ? showmessage : App.text("one_free_ticket_vailable"));
            spinButton.SetActive(true);
            // Set back to Normal because a spin click disables it, and the showButtons call after
            // the spin may offer it again.
            spinButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
        }
        else if (FinanceManager.LotoTicketsNum() <= 0)
        {
            showMessage(showmessage != "" ? showmessage : App.text("too_earler_for_lottery"));
            quitButton.SetActive(true);
        }
    }

    void showWarningMessage(string nmessage)
    {
        // The warning and normal message backgrounds are switched as a pair, so at most one is
        // visible; hideMessages turns both off.
        MessageBg.SetActive(false);
        WarningBG.SetActive(true);
        warningMessage.text = nmessage;
    }

    void showMessage(string nmessage)
    {
        MessageBg.SetActive(true);
        WarningBG.SetActive(false);
        message.text = nmessage;
    }

    void hideMessages()
    {
        MessageBg.SetActive(false);
        WarningBG.SetActive(false);
    }


    int countPowerupAvailableForLoto() {
        int result = 0;
        foreach (var entry in GLOBALS.powerupMeta)
        {
            // Each key in GLOBALS.powerupMeta counts once if one more of it can be added, so the
            // result runs from zero to the number of entries.
            result += FinanceManager.IsPowerupAvailableToAdd(entry.Key, 1) ? 1 : 0;
        }
        return result;
    }

    IEnumerator refreshWaitTime()
    {
        yield return null;
    }

    /// <summary>
    /// Formats Session.secondsToPass as days, hours and a 30-minute bucket. 90000 s gives 1 day
    /// with 3600 s left, then 1 hour with 0 left, so "1d 1h 0m". 5400 s gives "1h 0m", because
    /// exactly 1800 is not above 1800. 2000 s gives "30m", and 1000 s gives "less than 30m".
    /// </summary>
    private string CalculateTimeToPass()
    {
        string result = "";
        int seconds = Session.secondsToPass;
        int days = seconds / (60 * 60 * 24);
        if (days > 0)
        {
            result = days + "d ";
        }
        seconds -= (days * 60 * 60 * 24);

        int hour = seconds / (60 * 60);
        if (hour > 0)
        {
            result = result + hour + "h ";
        }
        seconds -= (hour * 60 * 60);
        if (seconds > 1800)
        {
            result += "30m";
        }
        else
        {
            if (result == "")
                result = "less than 30m";
            else
                result = result + "0m";
        }
        return result;
    }

    IEnumerator showPicture(GameObject stub, string helper)
    {
        yield return null;
    }

    public override void Diactivate()
    {
        base.Diactivate();
    }

    public override void ButtonClicked(string type)
    {
        // Every click hides the payment alert first, spin and quit included.
        alertPaymentPanel.GetComponent<AlertDialogManager>().Hide();

        if (type == "spin")
        {
            lotoRoller.SpinTheWheel();
            // Stays disabled for the whole spin; showButtons re-enables it only if a free ticket
            // is still available afterwards.
            spinButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);

            StartCoroutine("waitingForSpinEnds");
        }
        else if (type == "buy")
        {
            Session.communicationManager.Logger("Player clicked Buy button on the NextEpisode Dialog.", 3, "log");
            buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
            StartCoroutine("payForPass");
        }
        else
        {
            base.ButtonClicked(type);
        }
    }

    private IEnumerator waitingForSpinEnds()
    {
        // Checked once per frame; the wait ends only when the roller's spinning flag is false.
        while (lotoRoller.spinning)
        {
            yield return null;
        }
        // The roller's win message becomes the text of whichever branch showButtons picks,
        // replacing the default ticket texts.
        showButtons(lotoRoller.winMessage);
    }

    private void paymentCallback(PaymentData pd)
    {
        App.log("Payment Callback!");
        buyButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);

        // A successful payment only re-enables the buy button. A failure logs and shows pd.message
        // in the alert.
        if (pd.code == 0)
        {
            
        }
        else
        {
            Session.communicationManager.Logger("Buying  was failed: ", 3, "log");

            alertPaymentPanel.GetComponent<AlertDialogManager>().SetText(pd.message);
            alertPaymentPanel.GetComponent<AlertDialogManager>().Show();
        }
    }
  DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
