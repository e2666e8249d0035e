/*
 * Shows the help tips set for a level, one per activation. GetIfActualForLevel makes a hidden copy
 * of each tip whose level matches and queues it. It returns this dialog once per queued tip, so
 * the dialog system opens it that many times. Each Activate shows the head of the queue and
 * removes it. The dialog closes through the escape or gotIt actions, and any tap after two seconds
 * sends escape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/**
 * One tip per level
 */
public class HelpDialogActualTip : HelpDialogManager {
    List<HelpMeta> actualTip = new List<HelpMeta>(); 
    public TextMeshProUGUI title;

    GameObject currentPic;
    System.Action<string> dialogCallback;
    DialogConfData dconf = new DialogConfData ()
    {
        name = "helpActualTip",
        onScene = new List<string> { Help.GetTriggerName() },
        priority = 1,
        messages = new List<string> {
            "LevelStarted"
        },
        actions = new Dictionary<string, List<string>>() {
            { "escape", new List<string>{ "closeDialog" } },
            { "gotIt",  new List<string>{ "closeDialog" } }
        }
    };

    public List<IDialog>  GetIfActualForLevel(int level) {
        List<IDialog> conf = new List<IDialog>();

        foreach(HelpMeta help in tips) {
            if (levelForTipId(help.id) == level)
            {
                GameObject p = (GameObject)Instantiate(help.gameObject);
                p.transform.SetParent(gameObject.transform, false);

                help.prefab = p;
                p.SetActive(false);
                actualTip.Add(help);
                conf.Add(this);
            }
        }

        // Reorders the queue to match the order in Session.tips for the level.
        sortActualTips(level);

        return conf;
    }

    private void sortActualTips(int level) {
        if (!Session.tips.ContainsKey(level))
            return;

        List<HelpMeta>  res = new List<HelpMeta>();
        foreach(string id in Session.tips[level]){
            HelpMeta meta = actualTip.Find(refi => refi.id == id);

            if (meta != null)
                res.Add(meta);
        }

        // The new order is used only if every queued tip was found; otherwise the queue keeps the
        // order of tips.
        if (actualTip.Count == res.Count)
            actualTip = res;
    }

    /// <summary>
    /// Returns the first level whose list holds the id, or 0, so tips listed under no level match
    /// level 0.
    /// </summary>
    private int levelForTipId(string id) {
        foreach(KeyValuePair<int, List<string>> lvl in Session.tips ) {
            if (lvl.Value.Contains(id)) {
                return lvl.Key;
            }
        }
        return 0;
    }
	
    void Awake() {
        SetDialogConfig(dconf);
    }

    public void buttonClick(string name) {
        dialogCallback (name);
    }

    public override void Activate(System.Action<string> callback) {
        base.Activate(callback);
        dialogCallback = callback;

        // Requires a queued tip, which GetIfActualForLevel supplies.
        HelpMeta help = actualTip [0];
        title.text = App.text (help.title);
        help.prefab.SetActive (true);
        currentPic = help.prefab;

        actualTip.RemoveAt (0);

        gameObject.SetActive(true);
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);

        // Starts at zero scale so showHelpDialog can grow it in.
        gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
        StartCoroutine("showHelpDialog");
        StartCoroutine (waitForAnyClick ());
    }

    IEnumerator waitForAnyClick() {
        // Input in the first two seconds is ignored, so the dialog cannot be dismissed at once.
        yield return new WaitForSeconds (2.0f);

        while (true) {
            yield return null;
            if (Input.touchCount != 0 || Input.GetMouseButtonDown(0)) {
                dialogCallback ("escape");
                break;
            }
        }
    }

    public override void Diactivate() {
        base.Diactivate();
        currentPic.SetActive (false);
        gameObject.SetActive(false);
    }
}
