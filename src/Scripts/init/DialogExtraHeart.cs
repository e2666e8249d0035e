/*
 * Shows a bonus-life offer during a level and, when the player accepts, posts Session.bonusCode to
 * the backend under the bonusLife action. processSending sends the request and starts the
 * showSending coroutine. sendingCallback later sets success and gotResponse, and showSending polls
 * these each frame. On a success reply the dialog swaps to a delivery animation; on any other
 * reply a life is added locally and the dialog escapes to the map. ButtonClicked also reads the
 * success flag, so the first close after a successful send shows a web alert instead of closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using LitJson;

public class DialogExtraHeart :  DialogManager, IDialog
{
    private DialogConfData dconf;
   	public Transform closeDialogButtonPlace;
    public Transform sendButtonPlace;
    public  GameObject livePlus;
    public TMPro.TextMeshPro bonusText;
    public GameObject guy_with_notif;
    public GameObject guy_pointer;
    public TMPro.TextMeshPro deliver_text_1;
    public TMPro.TextMeshPro deliver_text_2;
    public GameObject ring;

    private int attempt;
    /// <summary>
    /// Set only when the reply's bonusLife object has a success key. The first non-accept click
    /// after that clears it, and that click becomes the bonusMissing alert instead of a close.
    /// </summary>
    private bool success;
    /// <summary>
    /// Set to true by sendingCallback on every reply, whatever the reply contains; showSending
    /// waits for it before choosing a branch.
    /// </summary>
    private bool gotResponse;

    public GameObject closeButtonPrefab;
    public GameObject sendButtonPrefab;
    public GameObject continueButtonPrefab;

    private GameObject closeButton;
    private GameObject sendButton;

    public DialogExtraHeart():base()
    {
        // escape closes the dialog and then runs softSwitchToMap, while close only closes; other
        // types passed to the base handler are looked up in this table.
        dconf = new DialogConfData {
            name = "extraHeart",
            onScene = new List<string> { "level" },
            priority = 1,
            messages = new List<string> { "ExtraHeart" },
            actions = new Dictionary<string,List<string>>() {
                { "escape", new List<string>() { "closeDialog", "softSwitchToMap" } },
                { "close", new List<string>() { "closeDialog" } }
            },
        };
    }

    void Awake()
    {
        // The config is registered before the buttons are built, and both buttons send their own
        // type strings back into ButtonClicked.
        SetDialogConfig(dconf);

        closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        sendButton = initButton(sendButton, sendButtonPrefab, sendButtonPlace, ButtonClicked);
    }
   
	protected override void Start () {
        base.Start();

        bonusText.text = App.text("bonus_text_1_1");
        deliver_text_1.text = App.text("bonus_text_2_1");
        deliver_text_2.text = App.text("bonus_text_2_2");
            
	}
    
    public override void Activate(System.Action<string> callback)
    {       
        // Resets every visual to the offer state, so a dialog reused after a successful send shows
        // the heart and bonus text again instead of the delivery screen.
        livePlus.SetActive(true);
        bonusText.gameObject.SetActive(true);
        ring.SetActive(false);
        guy_with_notif.SetActive(false);
        guy_pointer.SetActive(false);
        deliver_text_1.gameObject.SetActive(false);
        deliver_text_2.gameObject.SetActive(false);

        Session.communicationManager.Logger("Player saw the Bonus Live dialog", 2, "log");

        base.Activate(callback);        
    }

    public override void ButtonClicked(string type)
    {
        Session.communicationManager.Logger("Player clicked the " + type + " button on the Bonus Live dialog", 2, "log");

        if (type == "acceptLive")
        {
            processSending();
            // Disabled right after sending, and hidden later on success, so the accept button is
            // not clickable while the reply is pending.
            sendButton.GetComponent<ControlButtonManager>().SetStatus(ButtonStatus.Disabled);
        }
        else
        {
            // After a successful send, the next close or escape click is used up: it broadcasts
            // the bonusMissing web alert and clears success. Only a later click reaches the base
            // handler and closes.
            if (success)
            {
                Messenger<string>.Broadcast("ShowWebAlert", "bonusMissing");
                success = false;
            }
            else
            {              
                base.ButtonClicked(type);
            }
        }
    }

    /// <summary>
    /// Waits one second and then sends the close action, which the config maps to closeDialog only.
    /// </summary>
    private IEnumerator closeDialogAfterAlert()
    {
        yield return new WaitForSeconds(1);
        ButtonClicked("close");        
    }

    private void processSending()
    {   
        Dictionary<string, string> jsonData = new Dictionary<string, string>();

        jsonData.Add("code", Session.bonusCode);
        string jsonResult = JsonMapper.ToJson(jsonData);
        App.log("jsonResult = " + jsonResult);

        Session.BackboneService.Send(new PostPackData { actionId = "bonusLife", data = jsonResult }, sendingCallback);

        
        // The bonus id is stored and bonusLevel is set to -1 at once, before the reply arrives, so
        // both happen whether or not the request succeeds.
        StorageManager.GetInstance().SetBonusId(Session.bonusCode);
        Session.bonusLevel = -1;

        StartCoroutine("showSending");
                    
    }


    private IEnumerator showSending()
    {

        while (!gotResponse)
        {
            yield return null;
        }

        if (success) {

            livePlus.SetActive(false);
            bonusText.gameObject.SetActive(false);
            guy_with_notif.SetActive(true);
            guy_pointer.SetActive(true);
            deliver_text_1.gameObject.SetActive(true);
            deliver_text_2.gameObject.SetActive(true);
            sendButton.SetActive(false);                     

            yield return new WaitForSeconds(0.4f);

            // Five on/off blinks of 0.4 s each, after a first 0.4 s pause: 0.4 + 5 × 0.8 = 4.4 s
            // pass before the pointer moves.
            for(int i =0; i < 5; i++) {
                ring.SetActive(true);
                yield return new WaitForSeconds(0.4f);
                ring.SetActive(false);
                yield return new WaitForSeconds(0.4f);
            }

            Vector3 startPos = guy_pointer.transform.localPosition;
            // The pointer is shifted once by 0.18 on x and y in local space; z is kept.
            Vector3 endPos = new Vector3(startPos.x + 0.18f, startPos.y + 0.18f, startPos.z);
            guy_pointer.transform.localPosition = endPos;             

         
        }
        else {
            // A reply without success still grants one life locally. It then runs the escape
            // actions (close and softSwitchToMap) through ButtonClicked, whose success check is
            // false here.
            FinanceManager.IncreaseLivesNum();            
            ButtonClicked("escape");
        }
        
    }

    private void sendingCallback(string json)
    {
        App.log("sending Response " + json);

        // Parsed with MiniJSON. A reply that is not a JSON object gives null and skips to the end,
        // where gotResponse is still set.
        var da = Json.Deserialize(json) as Dictionary<string, object>;
        if (da != null && da.ContainsKey("bonusLife"))
        {
            App.log("In is a bonus life response");
            var infoDictionary = (Dictionary<string, object>)da["bonusLife"];

            // Only the presence of the success key matters; its value is not read.
            if (infoDictionary.ContainsKey("success"))
            {
                App.log("Found Success");
                success = true;                
            }
            else
            {
                App.log("no success found");
            }
        }
        App.log("end of response");
        gotResponse = true;
    }

    DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
