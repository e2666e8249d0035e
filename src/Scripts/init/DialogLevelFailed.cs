/*
 * Shows the level-failed dialog, where a heart breaks 1.2 s after activation. Based on the lives
 * count read in Start, it offers either continue or play again. When the stored lives count equals
 * Session.bonusLevel, ButtonClicked turns every button into a broadcast of ExtraHeart, the message
 * DialogExtraHeart's config lists, and then just closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DialogLevelFailed :  DialogManager, IDialog
{
    private DialogConfData dconf;
   	public Transform closeDialogButtonPlace;
    public Transform playAgainButtonPlace;
    public Transform continueButtonPlace;
    public GameObject closeButtonPrefab;
    public GameObject playAgainButtonPrefab;
    public GameObject continueButtonPrefab;
    public GameObject heartWhole;
    public GameObject heartBroken;

    private GameObject closeButton;  
    private GameObject playAgainButton;  
    private GameObject continueButton;


    public DialogLevelFailed():base()
    {
        // playAgain closes and sends TryAgain; escape and continue both close and switch to the
        // map.
        dconf = new DialogConfData {
            name = "levelFailed",
            onScene = new List<string> { "level" },
            priority = 1,
            messages = new List<string> { "GiveUp" },
            actions = new Dictionary<string,List<string>>() {
                { "playAgain", new List<string>() { "closeDialog", "sendMessage", "TryAgain" } },
                { "escape", new List<string>() { "closeDialog", "softSwitchToMap" } },               
                { "closeDialog", new List<string>() { "closeDialog" } },
                { "continue", new List<string>() { "closeDialog", "softSwitchToMap" } },
            },
        };
    }

	void Awake()
	{
		SetDialogConfig(dconf);
        closeButton =initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        playAgainButton = initButton(playAgainButton, playAgainButtonPrefab, playAgainButtonPlace, ButtonClicked);
        continueButton = initButton(continueButton, continueButtonPrefab, continueButtonPlace, ButtonClicked);
        // The hearts are set to whole only here in Awake, not in Activate.
        heartWhole.SetActive(true);
        heartBroken.SetActive(false);
	}

    /// <summary>
    /// With no lives left only continue is shown, otherwise only play again. The choice is made
    /// once in Start, not on each Activate.
    /// </summary>
    protected override void Start() {
        base.Start();
        // if last heart
        if (StorageManager.GetInstance().GetLivesNum() == 0)
        {
            continueButton.SetActive(true);
            playAgainButton.SetActive(false);
        }
        // if some heart
        else
        {
            continueButton.SetActive(false);
            playAgainButton.SetActive(true);
        }
    }

    public override void Activate(System.Action<string> callback)
    {
        base.Activate(callback);   
        StartCoroutine("breakHeart");
        // Any Everyplay recording that is running or paused is stopped when the dialog opens.
        if (EveryPlayManager.isEveryPlayEnabled()) {

            if (Everyplay.IsRecording() || Everyplay.IsPaused()) {
                Everyplay.StopRecording();
            }
        }
    }

    public override void ButtonClicked(string type)
    {
        // Checked before the requested type. On a match the requested action, playAgain included,
        // is dropped, and the dialog only broadcasts ExtraHeart and closes.
        if (StorageManager.GetInstance().GetLivesNum() == Session.bonusLevel)
        {
            Messenger.Broadcast("ExtraHeart");
            base.ButtonClicked("closeDialog");
        }
        else {
            base.ButtonClicked(type);
        }
    }
    

    private IEnumerator breakHeart()
    {
        // The delay lets the dialog appear before the heart swaps to broken and the heartLose
        // sound plays.
        yield return new WaitForSeconds(1.2f);
        heartWhole.SetActive(false);
        heartBroken.SetActive(true);
        Sound.Play("heartLose", 1);
    }
    
    DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
