/*
 * Runs a selection dialog built around a panel of shields, with close, select-all and action
 * buttons plus a connection status indicator. Awake registers the dialog configuration, builds the
 * three buttons and creates the indicator hidden. Activate centres the dialog and clears the
 * shields before the base class activates it. The prepareConnection coroutine waits in turn for a
 * connection, a login and the friends data, updating the indicator at each step. Two polling
 * coroutines keep the select-all and action buttons in step with what is selected in the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScrolledSelector : DialogManager, IDialog {
    static Vector3 middlePoint = new Vector3(4.5f, 3.2f, 0);

    /// <summary>
    /// Each action maps to the steps it triggers; selectAll maps to none, so its effect comes only
    /// from the override of ButtonClicked.
    /// </summary>
    protected DialogConfData dconf = new DialogConfData ()
    {
        name = "askForPass",
        onScene = new List<string> { TriggerNames.mapScene },
        priority = 1,
        messages = new List<string> {},
        actions = new Dictionary<string, List<string>>() {
            { "closeDialog", new List<string>{ "closeDialog" } },
            { "escape", new List<string>{ "closeDialog" } },
            { "selectAll", new List<string>{  } },
            { "send", new List<string>{ "closeDialog" } }
        }
    };

    // ********************************
    public Transform closeDialogButtonPlace;
    public Transform selectAllButtonPlace;
    public Transform actionButtonPlace;
    public Transform commCheckerPlace;

    public GameObject closeButtonPrefab;
    public GameObject selectAllButtonPrefab;
    public GameObject actionButtonPrefab;
    public GameObject commCheckerPrefab;

    public ShildPanel shildPanel;

    GameObject closeButton = null;
    GameObject selectAllButton = null;
    GameObject actionButton = null;
    CommunicationIndicator commChecker = null;
    // ********************************

    protected virtual void Awake() {
        SetDialogConfig(dconf);
        // Every button routes its clicks to ButtonClicked, which tells them apart by type string.
        closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        selectAllButton = initButton(selectAllButton, selectAllButtonPrefab, selectAllButtonPlace, ButtonClicked);
        actionButton = initButton(actionButton, actionButtonPrefab, actionButtonPlace, ButtonClicked);

        // The indicator is created once, placed at its anchor and hidden until prepareConnection
        // needs it.
        if (commChecker == null) {
            GameObject commCheckerObject = (GameObject)Instantiate(commCheckerPrefab);
            commCheckerObject.transform.parent = commCheckerPlace;
            commCheckerObject.transform.position = commCheckerPlace.position;
            commChecker = commCheckerObject.GetComponent<CommunicationIndicator>();
            commChecker.Hide();
        }
    }

    protected override void Start() {
        base.Start();
    }

    public override void Activate(System.Action<string> callback) {
        SetMiddle(middlePoint);
        shildPanel.CleanShilds();

        base.Activate(callback);
    }

    /// <summary>
    /// Each wait polls every 0.1 seconds with no time limit, so the coroutine stays suspended until
    /// the condition holds. It ends with select-all enabled but the action button still disabled,
    /// leaving checkSendButton to enable it once something is selected.
    /// </summary>
    protected IEnumerator prepareConnection() {
        if (!CommunicationManager.IsConnected()) {
            commChecker.Show();
            commChecker.SetText(App.text("comm_check_wifi"));
            while (!CommunicationManager.IsConnected()) {
                yield return new WaitForSeconds(0.1f);
            }
            commChecker.Hide();
        }

        // Both buttons stay disabled while login and friends data are pending.
        selectAllButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
        actionButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);

        if (CommunicationManager.IsStandAlone())
        {
            Messenger.Broadcast("fbLoginClicked");
            commChecker.SetText(App.text("comm_check_loggining"));
            commChecker.Show();
        }

        while (!Session.NetworkService.IsUserLoggedIn()) {
            yield return new WaitForSeconds(0.1f);
        }
        commChecker.Hide();

        // With no cached friends it requests them and shows a loading message; otherwise it pauses
        // one second before clearing the shields.
        if (Session.AllFriendsData.Count == 0) {
            Session.NetworkService.GetAllFriendsData();
            commChecker.Show();
            commChecker.SetText(App.text("comm_check_loading"));
        }
        else {
                yield return new WaitForSeconds(1);
        }

        shildPanel.CleanShilds();
        while (!Session.NetworkService.IsAllFriendsDataReady()) {
            yield return new WaitForSeconds(0.1f);
        }

        commChecker.Hide();
        selectAllButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
    }

    /// <summary>
    /// Checks every 0.2 seconds. When not everything is selected, only a Selected button is demoted
    /// to Normal, so a Disabled button stays disabled.
    /// </summary>
    IEnumerator checkAllButton() {
        while (true) {
            if (shildPanel.isSelectedAll()) {
                selectAllButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Selected);
            }
            else {
                if (selectAllButton.GetComponent<ControlButtonManager>().GetStatus() == ButtonStatus.Selected) {
                    selectAllButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Moves the button only between Disabled and Normal: for example, zero selected with the
    /// button Normal gives Disabled, while a Selected button is left alone.
    /// </summary>
    IEnumerator checkSendButton() {
        ControlButtonManager button = actionButton.GetComponent<ControlButtonManager>();
        while (true) {
            if (shildPanel.GetSelectedNum() > 0) {
                if (button.GetStatus() == ButtonStatus.Disabled){
                    button.SetStatus(ButtonStatus.Normal);
                }
            }
            else {
                if (button.GetStatus() == ButtonStatus.Normal) {
                    button.SetStatus(ButtonStatus.Disabled);
                }
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// For selectAll, the button state follows the value SelectAll returns. Every type, selectAll
    /// included, is then passed to the base class.
    /// </summary>
    public override void ButtonClicked(string type) {
        if (type == "selectAll")
        {
            var selState = shildPanel.SelectAll();
            if (selState)
            {
                selectAllButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Selected);
            }
            else
            {
                selectAllButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Normal);
            }
        }

        base.ButtonClicked(type);
    }

    DialogConfData IDialog.GetDialogConfig() {
        return GetDialogConfig();
    }
}
