/*
 * Runs the level-completed dialog. Activate reads the finished level's progress, fills the level
 * and score labels, and schedules the star reveals and a win sound. Buttons are built once in
 * Awake and all route to ButtonClicked. A looping coroutine started in Start keeps either next or
 * share visible in their shared slot. ButtonClicked checks the video-recording cases before the
 * pressed type, so those can override any button. The configured actions close the dialog, and
 * escape and next also soft-switch to the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class DialogCompleted: DialogManager, IDialog {
    private DialogConfData dconf;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    public TextMesh levelLabel;
    public TextMeshPro scoreLabel;
    public Transform closeDialogButtonPlace;
    public Transform shareDialogButtonPlace;
    public GameObject closeButtonPrefab;
    public GameObject nextButtonPrefab;
    public GameObject shareButtonPrefab;
    public FeedbackBar difficultyBar;
    public FeedbackBar interestBar;

    /// <summary>
    /// These are instances created in Awake from the prefabs.
    /// </summary>
    private GameObject closeButton;
    private GameObject nextButton;
    private GameObject shareButton;
    /// <summary>
    /// Score and stars snapshot, sent along with the share news.
    /// </summary>
    private LevelResult levelResult;
    private LevelProgressData levelProgress;

    public DialogCompleted()
        : base() {
        this.dconf = new DialogConfData {
            name = "levelCompleted",
            onScene = new List<string> {
                "level"
            },
            priority = 1,
            messages = new List<string> {
                "LevelCompleted"
            },
            actions = new Dictionary<string, List<string>> {
                {
                    "close", new List<string> {
                        "closeDialog"
                    }
                }, {
                    "escape", new List<string> {
                        "closeDialog",
                        "softSwitchToMap"
                    }
                }, {
                    "next", new List<string> {
                        "closeDialog",
                        "softSwitchToMap"
                    }
                }
            }
        };
    }

    void Awake() {
        this.SetDialogConfig(this.dconf);

        this.closeButton = this.initButton(this.closeButton, this.closeButtonPrefab, this.closeDialogButtonPlace, this.ButtonClicked);
        this.shareButton = this.initButton(this.shareButton, this.shareButtonPrefab, this.shareDialogButtonPlace, this.ButtonClicked);
        // Next is placed in the share slot; buttonSwitcher decides which of the two is active.
        this.nextButton = this.initButton(this.nextButton, this.nextButtonPrefab, this.shareDialogButtonPlace, this.ButtonClicked);
    }

    protected override void Start() {
        base.Start();
        StartCoroutine("buttonSwitcher");
    }

    public override void Activate(Action<string> callback) {
        // Progress is read fresh on each activation. ButtonClicked and buttonSwitcher use this
        // stored value afterwards.
        this.levelProgress = LevelManager.GetLevelProgressData();
        this.levelResult = new LevelResult {
            score = this.levelProgress.currentScore,
            stars = this.levelProgress.stars,
        };
        this.levelLabel.text = this.levelProgress.levelNum.ToString();
        this.scoreLabel.text = this.levelProgress.currentScore.ToString();

        base.Activate(callback);
        // Star delays follow the star count: one star at 1.2 s, a second at 2 s if stars > 1, and
        // a third at 3 s if stars > 2. For example, 2 stars reveals only star1 and star2.
        StartCoroutine(this.showStar(this.star1, 1.2f));

        if (levelProgress.stars > 1) {
            StartCoroutine(this.showStar(this.star2, 2f));
        }

        if (levelProgress.stars > 2) {
            StartCoroutine(this.showStar(this.star3, 3f));
        }

        StartCoroutine(this.winCorol());
    }

    private IEnumerator winCorol() {
        // The sound plays 0.7 s in, before the first star appears.
        yield return new WaitForSeconds(0.7f);
        Sound.Play("winDialog");
    }

    private IEnumerator showStar(GameObject star, float delay) {
        yield return new WaitForSeconds(delay);
        var origin = star.transform.position;
        // Offsets the star by -0.5 on x and y; the last tween brings it back to origin with cubic
        // ease-in.
        var start = new Vector3(origin.x - 0.5f, origin.y - 0.5f, origin.z);
        star.transform.position = start;
        // Paired From and To tweens over 0.8 s fade alpha from 0 to 1, rotate from a relative (0,
        // 90, 90) offset back to zero, and shrink scale from 10 to 1.
        HOTween.From(star.GetComponent<SpriteRenderer>(), 0.8f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
        HOTween.To(star.GetComponent<SpriteRenderer>(), 0.8f, new TweenParms().Prop("color", new Color(1, 1, 1, 1)));

        HOTween.From(star.transform, 0.8f, new TweenParms().Prop("rotation", new Vector3(0, 90, 90), true));
        HOTween.To(star.transform, 0.8f, new TweenParms().Prop("rotation", new Vector3(0, 0, 0)));

        HOTween.From(star.transform, 0.8f, "localScale", new Vector3(10, 10, 1));
        HOTween.To(star.transform, 0.8f, "localScale", new Vector3(1, 1, 1));

		HOTween.To(star.transform, 0.8f, "position", origin, false, EaseType.EaseInCubic, 0);

        // The star is made active only after the delay has passed and its tweens are set up.
        star.SetActive(true);
    }

    private IEnumerator buttonSwitcher() {
        // Loops without end, re-checking every 0.3 s. Standalone builds and levels below 21 show
        // next; all others show share. For example, level 20 shows next, and level 21 outside
        // standalone shows share.
        while (true) {
            if (CommunicationManager.IsStandAlone() || this.levelProgress.levelNum < 21) {
                this.nextButton.SetActive(true);
                this.shareButton.SetActive(false);
            } else {
                this.nextButton.SetActive(false);
                this.shareButton.SetActive(true);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    public override void ButtonClicked(string type) {

        // Level 5 with recording support overrides whatever was pressed: it broadcasts the unlock
        // and closes.
        if (Everyplay.IsRecordingSupported() && this.levelProgress.levelNum == 5) {
            Messenger.Broadcast("UnlockVideoRecording");
            base.ButtonClicked ("close");
        } else if(EveryPlayManager.RecordIsReady) {
            EveryPlayManager.RecordIsReady = false;
            Everyplay.ShowSharingModal();
        } else if (type == "share") {
            // newsIsSent runs when sending completes and continues as next.
            Session.communicationManager.SendNewsAboutLevelIsCompleted(this.levelProgress.levelNum, this.levelResult, this.newsIsSent);
        } else if (type == "next") {
            int lvlNum = levelProgress.levelNum;
            // Levels 1 and 2 go straight into the following level, so level 2 starts level 3. From
            // level 3 on, next goes to the base handler, where the config maps it to closing and a
            // map switch.
            if (lvlNum < 3)
                LevelManager.StartNewLevel (Session.levelSceneName, lvlNum + 1);
            else
                base.ButtonClicked (type);
        } else {
            base.ButtonClicked(type);
        }
    }

    private void newsIsSent() {
        base.ButtonClicked("next");
    }

    /// <summary>
    /// This explicit interface member forwards to the base config getter.
    /// </summary>
    DialogConfData IDialog.GetDialogConfig() {
        return this.GetDialogConfig();
    }
}
