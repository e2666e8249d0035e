/*
 * Turns broadcast game messages into a priority queue of dialogs and shows them one at a time.
 * Awake creates every dialog prefab as a hidden child, and each subscribed message goes through
 * onMessage, which queues each dialog whose config lists that message. A looping coroutine checks
 * the queue once a second, activates the entry with the lowest priority number and shows the
 * shadow. The dialog reports button names to dialogActionCallback, whose action list may close it,
 * clear the queue and switch to the map scene, or broadcast a further message. The static
 * activeDialog and IsShowingDialogReady keep a second dialog from opening until shutdownDialog
 * finishes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DialogsSupervisor : MonoBehaviour
{

    public string sceneName;
    public GameObject shortNotePrefab;
    private GameObject shortNote;

    public GameObject[] dialogsPrefab;

    /// <summary>
    /// Holds one IDialog per prefab, in prefab order. onMessage checks the dialogs in this order.
    /// </summary>
    public List<IDialog> dialogs = new List<IDialog>();
    /// <summary>
    /// Configs of waiting dialogs. The dialog being shown stays in this list until shutdownDialog
    /// removes it.
    /// </summary>
    private List<DialogConfData> queue = new List<DialogConfData>();
    public GameObject shadow;
    public static DialogConfData activeDialog;

    /// <summary>
    /// False while a dialog is open. The queue loop opens a new dialog only when this is true.
    /// </summary>
    public static bool IsShowingDialogReady = false;

    /// <summary>
    /// Scene name set by "softSwitchToMap". The queue loop loads it on a tick that opens no dialog,
    /// then empties it.
    /// </summary>
    string switchToScene = string.Empty;

    void Awake()
    {

        shadow.SetActive(true);

        foreach (GameObject dialog in dialogsPrefab)
        {
            GameObject dialogObject = (GameObject)Instantiate(dialog);
            // Passing false keeps the prefab's local layout under this object rather than its
            // world position.
            dialogObject.transform.SetParent(gameObject.transform, false);
            dialogs.Add((IDialog)dialogObject.GetComponent(typeof(IDialog)));

            // Dialogs stay hidden until the queue loop activates them.
            dialogObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each listener added here is removed in OnDisable with the same name and signature.
    /// </summary>
    void OnEnable()
    {
        Messenger<int, LevelResult>.AddListener("LevelCompleted", onLevelCompleted);
        Messenger<int>.AddListener("LevelPicked", onLevelPicked);
        Messenger.AddListener("OutOfMoves", onOutOfMoves);
        Messenger<int>.AddListener("LevelStarted", onLevelStarted);
        Messenger.AddListener("GiveUp", onGiveUp);
        Messenger.AddListener("LevelUnderConstruction", onLevelUnderConstruction);
        Messenger.AddListener("NextEpisodePass", onNextEpisodePass);
        Messenger.AddListener("AskForPass", onAskForPass);
        Messenger.AddListener("UnlockVideoRecording", onUnlockVideoRecording);
	    Messenger.AddListener("AskForLives", onAskForLives);
	    Messenger.AddListener("ShowRequests", onShowRequests);
        Messenger.AddListener("GetMoreLives", onGetMoreLives);
        Messenger.AddListener("QuitLevel", onQuitLevel);
        Messenger.AddListener("BombAlert", onBombAlert);
        Messenger.AddListener("ExtraHeart", onExtraHeart);
        Messenger.AddListener("ShowLottery", onShowLottery);
		Messenger.AddListener("ExtraHeart2", onExtraHeart2);
        Messenger.AddListener("PaymentInBeta", onPaymentInBeta);
        Messenger.AddListener("DailySendingLives", onDailySendingLives);
        Messenger<object>.AddListener("ExternalNote", onExternalNote);
		Messenger<object>.AddListener("DisabledPowerup", onDisabledPowerup);		
		Messenger<object>.AddListener("BuyPowerup", onBuyPowerup);		
		Messenger<string, float>.AddListener("ShowNote", onShowNote);

    }

    void OnDisable()
    {

        Messenger<int, LevelResult>.RemoveListener("LevelCompleted", onLevelCompleted);
        Messenger<int>.RemoveListener("LevelPicked", onLevelPicked);
        Messenger.RemoveListener("OutOfMoves", onOutOfMoves);
        Messenger.RemoveListener("GiveUp", onGiveUp);
        Messenger.RemoveListener("LevelUnderConstruction", onLevelUnderConstruction);
        Messenger<int>.RemoveListener("LevelStarted", onLevelStarted);
        Messenger.RemoveListener("NextEpisodePass", onNextEpisodePass);
        Messenger.RemoveListener("AskForPass", onAskForPass);
        Messenger.RemoveListener("UnlockVideoRecording", onUnlockVideoRecording);
        Messenger.RemoveListener("AskForLives", onAskForLives);
        Messenger.RemoveListener("ShowRequests", onShowRequests);
        Messenger.RemoveListener("GetMoreLives", onGetMoreLives);
        Messenger.RemoveListener("QuitLevel", onQuitLevel);
        Messenger.RemoveListener("BombAlert", onBombAlert);
        Messenger.RemoveListener("ExtraHeart", onExtraHeart);
        Messenger.RemoveListener("ShowLottery", onShowLottery);
	    Messenger.RemoveListener("ExtraHeart2", onExtraHeart2);
        Messenger.RemoveListener("PaymentInBeta", onPaymentInBeta);
        Messenger.RemoveListener("DailySendingLives", onDailySendingLives);
        Messenger<object>.RemoveListener("ExternalNote", onExternalNote);
        Messenger<object>.RemoveListener("DisabledPowerup", onDisabledPowerup);
        Messenger<object>.RemoveListener("BuyPowerup", onBuyPowerup);
        Messenger<string, float>.RemoveListener("ShowNote", onShowNote);
    }

    /// <summary>
    /// Notes bypass the queue. One instance is created on first use and reused for every later
    /// note.
    /// </summary>
    private void onShowNote(string text, float delay)
    {
        if (shortNote == null) {
            shortNote = (GameObject)Instantiate(shortNotePrefab);
            shortNote.transform.parent = gameObject.transform;
        }

        shortNote.GetComponent<ShortNote>().ShowNote(text, delay);
    }

    private void onExternalNote(object data)
    {
        // The payload reaches the dialog as paramObject, which onMessage hands to initParam.
        onMessage("ExternalNote", 0, 0, string.Empty, data);
    }

    private void onDisabledPowerup(object data)
    {
        onMessage("DisabledPowerup", 0, 0, string.Empty, data);
    }

    private void onBuyPowerup(object data)
    {
        onMessage("BuyPowerup", 0, 0, string.Empty, data);
    }

    private void onExtraHeart()
    {
        onMessage("ExtraHeart");
    }

    private void onShowLottery()
    {
        onMessage("ShowLottery");
    }

    private void onUnlockVideoRecording()
    {
        onMessage("UnlockVideoRecording");
    }

    private void onExtraHeart2()
    {
        onMessage("ExtraHeart2");
    }


    private void onPaymentInBeta()
    {
        onMessage("PaymentInBeta");
    }

    private void onDailySendingLives()
    {
        onMessage("DailySendingLives");
    }

    private void onLevelUnderConstruction()
    {

        onMessage("LevelUnderConstruction");
    }

    private void onLevelStarted(int level)
    {
        // The level number is passed as paramInt, which tip dialogs use to choose the tips for
        // that level.
        onMessage("LevelStarted", level);
    }

    private void onBombAlert()
    {
        onMessage("BombAlert");
    }

    private void onQuitLevel()
    {
        onMessage("QuitLevel");
    }

    private void onShowRequests()
    {
        onMessage("ShowRequests");
    }

    private void onAskForLives()
    {
        onMessage("AskForLives");
    }

    private void onGetMoreLives()
    {
        onMessage("GetMoreLives");
    }

    private void onLevelCompleted(int levelNum, LevelResult levelResult)
    {
        // The level number and result are not forwarded; only the message name is used.
        onMessage("LevelCompleted");
    }

    private void onLevelPicked(int levelNum)
    {
        onMessage("LevelPicked");
    }

    private void onNextEpisodePass()
    {
        onMessage("NextEpisodePass");
    }

    private void onOutOfMoves()
    {
        onMessage("OutOfMoves");
    }

    private void onAskForPass()
    {
        onMessage("AskForPass");
    }

    private void onGiveUp()
    {
        onMessage("GiveUp");
    }

    // Use this for initialization
    void Start()
    {
        // The loop's first check comes after a one-second wait, so the ready flag set on the next
        // line is in place by then.
        StartCoroutine("showDialogFromQueue");
        IsShowingDialogReady = true;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void onMessage(string messageName, int paramInt = 0, float paramFloat = 0f, string paramString = "", object paramObject = null)
    {
        foreach (IDialog dialog in dialogs)
        {
            // Every matching dialog is queued, so one message can enqueue several dialogs.
            if (isActualForQueue(dialog, messageName))
            {
                if (dialog is HelpDialogActualTip)
                {
                    // The tip dialog itself is not queued. The dialogs it returns for the level
                    // are queued instead, and null entries are skipped.
                    List<IDialog> dialogsFromTips = ((HelpDialogActualTip)dialog).GetIfActualForLevel(paramInt);
                    foreach (IDialog dialogFromTip in dialogsFromTips)
                    {
                        if (dialogFromTip != null)
                        {
                            addDialogToQueue(dialogFromTip);
                        }
                    }
                }
                else if (dialog is DialogExternalNote)
                {
                    ((DialogExternalNote)dialog).initParam(paramObject);
                    // initParam has already stored the payload, so the dialog holds it when it is
                    // later shown.
                    addDialogToQueue(dialog);
                }
                else if (dialog is DialogDisabledPowerup)
                {
                    ((DialogDisabledPowerup)dialog).initParam(paramObject);
                    addDialogToQueue(dialog);
                }
				else if (dialog is DialogBuyPowerup)
				{
                    ((DialogBuyPowerup)dialog).initParam(paramObject);
                    addDialogToQueue(dialog);
				}
                else
                {
                    addDialogToQueue(dialog);
                }
            }
        }
    }

    IEnumerator showDialogFromQueue()
    {
        while (true)
        {
            // The queue is polled once per second, so a dialog appears up to a second after its
            // message arrives.
            yield return new WaitForSeconds(1.0f);
            if (IsShowingDialogReady && queue.Count > 0)
            {
                // Cleared before activation. Only shutdownDialog sets it back, which keeps dialogs
                // opening one at a time.
                IsShowingDialogReady = false;
                activeDialog = getNextDialogFromQueue();

                if (activeDialog != null)
                {
                    getDialogByConfig(activeDialog).Activate(dialogActionCallback);
                    shadow.GetComponent<ShadowManager>().Show();
                }
            }
            else if (switchToScene != string.Empty)
            {
                // This branch is reached on ticks that open no dialog. After "softSwitchToMap"
                // empties the queue, the next tick waits another half second and then loads the
                // scene.
                yield return new WaitForSeconds(0.5f);
                Application.LoadLevel(switchToScene);
                switchToScene = string.Empty;
            }
        }

    }

    private void dialogActionCallback(string name)
    {
        // Button names that have no entry in the active config's actions are ignored.
        if ((activeDialog != null) && (activeDialog.actions.ContainsKey(name)))
        {
            List<string> actions = activeDialog.actions[name];

            // processDialogActions advances the index, not the loop, because some actions consume
            // the following entry.
            for (int i = 0; i < actions.Count; )
            {
                i = processDialogActions(actions, i);
            }
        }
    }

    private int processDialogActions(List<string> actions, int index)
    {
        // For "play", the list is [closeDialog, sendMessage, PlayStarted]. Index 0 starts the
        // shutdown and returns 1. Index 1 broadcasts "PlayStarted" and returns 3, which ends the
        // loop. Unknown actions are skipped with index + 1.
        string action = actions[index];
        switch (action)
        {
            case "closeDialog":
                StartCoroutine("shutdownDialog");
                break;
            case "softSwitchToMap":
                // Pending dialogs are dropped so that the queue loop moves on to the scene switch.
                queue.Clear();
                switchToScene = Session.mapSceneName;
                break;
            case "sendMessage":                 
                // "sendMessage" must be followed by a message name. That entry is consumed here
                // and not run as an action.
                Messenger.Broadcast(actions[++index]);
                break;
        }

        ++index;

        return index;
    }

    IEnumerator shutdownDialog()
    {
        // A short delay before hiding. If activeDialog has been cleared in the meantime, nothing
        // happens.
        yield return new WaitForSeconds(0.2f);

        if (activeDialog != null)
        {

            getDialogByConfig(activeDialog).Diactivate();
            // Removing the config does no harm when "softSwitchToMap" has already cleared the
            // queue.
            queue.Remove(activeDialog);
            shadow.GetComponent<ShadowManager>().Hide();
            IsShowingDialogReady = true;
            activeDialog = null;
        }
    }

    private DialogConfData getNextDialogFromQueue()
    {
        if (queue.Count > 0)
        {
            DialogConfData resultDialog = null;
            // The lowest priority number wins, and ties keep the earlier entry: priorities [2, 1,
            // 1] pick the first 1.
            foreach (DialogConfData dialogConfig in queue)
            {
                if (resultDialog == null)
                {
                    resultDialog = dialogConfig;
                }
                else if (resultDialog.priority > dialogConfig.priority) 
                {
                    resultDialog = dialogConfig;
                }
            }
            return resultDialog;
        }

        return null;
    }

    private IDialog getDialogByConfig(DialogConfData cd)
    {
        // Each config carries the game object of its dialog, and the IDialog component is fetched
        // from it.
        return (IDialog) cd.gameObject.GetComponent(typeof(IDialog));
    }

    private void addDialogToQueue(IDialog dialog)
    {
        DialogConfData dialogConfig = dialog.GetDialogConfig();
        if (!isAlreadyInTheQueue(dialogConfig))
        {
            queue.Add(dialogConfig);
        }
    }

    private bool isAlreadyInTheQueue(DialogConfData dc)
    {
        // A config whose name matches the dialog being shown is never queued, "helpActualTip"
        // included.
        if (activeDialog != null)
        {
            if (activeDialog.name == dc.name)
            {
                return true;
            }
        }

        // Configs named "helpActualTip" may be queued more than once. Every other name is queued
        // at most once.
        if (dc.name == "helpActualTip")
        {
            return false;
        }

        foreach (DialogConfData dialogConfig in queue)
        {
            if (dialogConfig.name == dc.name)
            {
                return true;
            }
        }
        return false;
    }

    private bool isActualForQueue(IDialog dialog, string messageName)
    {
        DialogConfData dcf = dialog.GetDialogConfig();
        // A message counts when it appears in the config's messages list.
        if (dcf.messages.IndexOf(messageName) > -1)
        {
            return true;
        }
        return false;
    }
}
