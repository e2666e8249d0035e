/*
 * Shows an information dialog for a powerup that is still locked. initParam fills the title, the
 * description, a locking note built from the name and unlock level, and the matching icon.
 * Activate stores the callback that both button handlers forward the clicked name to, then starts
 * the showHelpDialog coroutine from zero scale. Diactivate hides the object. The escape and quit
 * actions both map to closeDialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class DialogDisabledPowerup: HelpDialogManager {
    public TextMeshProUGUI title;
    public TextMeshProUGUI lockingNote;
    public TextMeshProUGUI discription;
    public Button button0;
    public TextMeshProUGUI button1Text0;
    public GameObject[] powerupItems;
    public string[] powerupIds;

    private Action<string> dialogCallback;
    private DialogConfData dconf;

    public DialogDisabledPowerup() {
        this.dconf = new DialogConfData {
            name = "DisabledPowerup",
            onScene = new List<string> {
                "level"
            },
            priority = 1,
            messages = new List<string> {
                "DisabledPowerup"
            },
            actions = new Dictionary<string, List<string>> {
                {
                    "escape",
                    new List<string>{
                        "closeDialog"
                    }
                },
                {
                    "quit",
                    new List<string>{
                        "closeDialog"
                    }
                }
            }
        };
    }

    public void initParam(object data) {
        // Throws InvalidCastException unless data is a PowerupMeta.
        PowerupMeta powerup = (PowerupMeta)data;

        string id = powerup.powerupId;
        string name = powerup.name;
        string levelNum = powerup.unlockLevel.ToString();
        string desc = powerup.desc_bundle;

        title.text = name;
        // The "lockedPowerup" text gets name and levelNum as its substitution values, so the note
        // names both the powerup and the level that unlocks it.
        this.lockingNote.text = App.text("lockedPowerup", new Dictionary<string, string> { { "name", name }, { "levelNum", levelNum } });
        this.discription.text = App.text(desc);

        // Icons come from parallel arrays. All are hidden, then the one at the matching id's index
        // is shown; an unknown id leaves none visible.
        foreach (GameObject obj in this.powerupItems) {
            obj.SetActive(false);
        }
        int index = Array.FindIndex(this.powerupIds, (item) => item == id);

        if (index > -1) {
            this.powerupItems[index].SetActive(true);
        }
    }

    void Awake() {
        this.SetDialogConfig(this.dconf);
        this.button0.gameObject.SetActive(true);
    }


    /// <summary>
    /// Both handlers need Activate to have run first, because dialogCallback is only set there.
    /// </summary>
    public void buttonListener(string name) {
        App.log("Listened Button Clicked " + name);
        this.dialogCallback(name);
    }


    public void buttonClick(string name) {
        App.log("Button Clicked " + name);
        this.dialogCallback(name);
    }

    public override void Activate(Action<string> callback) {
        base.Activate(callback);
        this.dialogCallback = callback;
        gameObject.SetActive(true);
        // The dialog is reset to centre and zero scale before the showHelpDialog coroutine starts.
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        gameObject.transform.localScale = new Vector3(0, 0, 1);
        StartCoroutine("showHelpDialog");
    }

    public override void Diactivate() {
        base.Diactivate();
        gameObject.SetActive(false);
    }
}
