/*
 * Shows a map-scene dialog that sends hearts to a list of friends and adapts how many recipients
 * the next send may include. A button press records the send date and, for "continue", takes the
 * first entries of the chosen friend list up to a computed limit and passes their uids to
 * Session.NetworkService.SendHeartToFriends. The response goes to SendHeartcallbackProcess, which
 * raises the stored limit by 5 when the reply contains "request" and lowers it by 5 otherwise.
 * Activate must run before any button press because it stores the callback that buttonClick calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class DialogDailySendingLives: HelpDialogManager {

    public Toggle friendsToggle;
    public Toggle invitedToggle;

    public TextMeshProUGUI text;
    public TextMeshProUGUI check1Text;
    public TextMeshProUGUI check2Text;

    private Action<string> dialogCallback;
    private DialogConfData dconf;

    public DialogDailySendingLives() {
        this.dconf = new DialogConfData {
            name = "dailySendingLives",
            onScene = new List<string> {
                "map"
            },
            priority = 1,
            messages = new List<string> {
                "DailySendingLives"
            },
            actions = new Dictionary<string, List<string>> {
                {
                    "escape",
                    new List<string>{
                        "closeDialog"
                    }
                },
                {
                    "close",
                    new List<string>{
                        "closeDialog"
                    }
                }
            }
        };
    }

    void Awake() {
        this.SetDialogConfig(this.dconf);

        this.text.text = App.text("send_lives_dialog_text");
        this.check1Text.text = App.text("send_lives_dialog_check1");
        this.check2Text.text = App.text("send_lives_dialog_check2");
    }


    public void buttonClick(string name) {
        // The date is stored for every button, including close or escape, not only for a send.
        StorageManager.GetInstance().SetSendingLiveDate(DateTime.Now);

        if (name == "continue") {
            this.invokeFBDialog();
            // The dialog closes right after the request starts; the outcome arrives later in
            // SendHeartcallbackProcess.
            this.dialogCallback("close");
        } else {
            this.dialogCallback(name);
        }
    }

    private void invokeFBDialog() {
        var friendsTo = this.friendsToggle.isOn;
        var invitableTo = this.invitedToggle.isOn;
        // The invited toggle alone picks the list: on uses Session.AllFriendsData, off uses
        // Session.friendsData.
        var list = invitableTo == true ? Session.AllFriendsData : Session.friendsData;

        var limit = list.Count > 50 ? 50 : list.Count; // max limit is 50
        // A stored limit of 0 counts as no value yet and becomes the default of 15.
        int defLimit = StorageManager.GetInstance().GetSendingHeartToNewLimit() == 0 ? 15 : StorageManager.GetInstance().GetSendingHeartToNewLimit();
        // This caps the entries taken beyond the size of friendsData. With 50 entries, 20 friends
        // and defLimit 15, 50 - 20 = 30 exceeds 15, so the limit becomes 35. With 30 entries, 30 -
        // 20 = 10 does not exceed 15, so it stays 30.
        limit = (limit - Session.friendsData.Count) > defLimit ? Session.friendsData.Count + defLimit : limit;

        // This second clamp is needed because friendsData.Count + defLimit can pass 50, for
        // example 40 + 15 = 55, which becomes 50.
        limit = limit > 50 ? 50 : limit; // new limit is 50 as well
        if (invitableTo)
            Session.communicationManager.Logger("Player clicked to send to invitable.  Total of them are  " + Session.AllFriendsData.Count, 2);

        List<string> fIds = new List<string>();
        for (int i = 0; i < limit; i++) {
            fIds.Add(list[i].uid);
        }

        Session.NetworkService.SendHeartToFriends(fIds, SendHeartcallbackProcess);
    }

    private void SendHeartcallbackProcess(FBResult result) {
        StorageManager sm = StorageManager.GetInstance();

        int curLimit = sm.GetSendingHeartToNewLimit() == 0 ? 15 : sm.GetSendingHeartToNewLimit();

        // A null result leaves the stored limit unchanged.
        if (result != null) {
            // If the reply is not a JSON object, the dictionary is empty, and the cancel branch
            // below runs.
            Dictionary<string, object> dict = (MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>) ?? new Dictionary<string, object>();

            FbDebug.Info(result.Text);

            object requestId = null;
            if (dict.TryGetValue("request", out requestId)) {
                object toList = null;
                dict.TryGetValue("to", out toList);

                List<object> arr = (List<object>)toList;

                for (var i = 0; i < arr.Count; i++) {
                    var uid = arr[i].ToString();
                    StorageManager.GetInstance().SetHeartSendDateForUid(uid, DateTime.UtcNow);
                }

                // A successful send grows the limit, for example 15 to 20. From 48 it goes to 53
                // and is then clamped to 50.
                curLimit += 5;
                curLimit = curLimit > 50 ? 50 : curLimit;

                sm.SetSendingHeartToNewLimit(curLimit);
                Session.communicationManager.Logger("Player sent heart to " + arr.Count + " friends. Limit set to " + curLimit, 2);
            } else {
                // A cancel shrinks the limit, for example 15 to 10. From 7 it goes to 2 and is
                // then raised to the floor of 5.
                curLimit -= 5;
                curLimit = curLimit < 5 ? 5 : curLimit;

                sm.SetSendingHeartToNewLimit(curLimit);

                Session.communicationManager.Logger("Sent heart was canceled by player. " + this.print_dic(dict) + "  Limit set to " + curLimit, 2);
            }
        }
    }

    /// <summary>
    /// Joins each pair as "key:value, ", trailing separator included, for the cancel log line.
    /// </summary>
    private string print_dic(Dictionary<string, object> responseObject) {
        string str = string.Empty;

        foreach (KeyValuePair<string, object> obj in responseObject) {
            str += obj.Key + ":" + obj.Value.ToString() + ", ";
        }

        return str;
    }

    /// <summary>
    /// Both toggles are switched back on each time, and the dialog starts at zero scale before the
    /// showHelpDialog coroutine starts.
    /// </summary>
    public override void Activate(Action<string> callback) {
        base.Activate(callback);
        this.dialogCallback = callback;
        this.friendsToggle.isOn = true;
        this.invitedToggle.isOn = true;
        gameObject.SetActive(true);
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        gameObject.transform.localScale = new Vector3(0, 0, 1);
        StartCoroutine("showHelpDialog");
    }

    public override void Diactivate() {
        base.Diactivate();
        gameObject.SetActive(false);
    }
}
