/*
 * Builds a note dialog for the map and level scenes from a dictionary payload: a title, text, an
 * optional picture loaded from a URL and up to three buttons. initParam fills the dialog, and
 * Activate then shows it and, if a picture URL was set, starts the download. A press goes to
 * buttonListener, which reports the button name through communicationManager and acts by the
 * button's kind. The resulting action name goes through buttonClick, which replaces it with
 * "jumpToMap" when the payload asked for escapeToMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

/// <summary>
/// Holds one button read from the payload; kind picks what buttonListener does with param.
/// </summary>
public class ExternalNoteButton {
    public string title;
    public int kind;
    public string param;
}

public class DialogExternalNote : HelpDialogManager {
	public TextMeshProUGUI title;
	public TextMeshProUGUI note;
	public RawImage picture;
	public Button button1;
    public TextMeshProUGUI button1Text1;
	public Button button2;
    public TextMeshProUGUI button1Text2;
	public Button button0;
    public TextMeshProUGUI button1Text0;
	
	private string picUrl;
    private bool escapeToMap = false;
    private Dictionary<string, ExternalNoteButton> buttons;
	
	private Action<string> dialogCallback;
	private DialogConfData dconf;
	
	/// <summary>
	/// In dconf, "jumpToMap" maps to closing the dialog and then softSwitchToMap, which is the path
	/// escapeToMap forces.
	/// </summary>
	public DialogExternalNote(): base() {
        this.buttons = new Dictionary<string, ExternalNoteButton>();
        
        this.dconf = new DialogConfData() {
            name = "externalNote",
            onScene = new List<string> {
                "map",
				"level"
            },
            priority = 1,
            messages = new List<string> {
                "ExternalNote"
            },
            actions = new Dictionary<string, List<string>> {
                {
                    "escape",
                    new List<string>{
                         "closeDialog"
                    }
                },
                {
                    "jumpToMap",
                    new List<string>{
                        "closeDialog",
                        "softSwitchToMap"
                    }
                }
            }
        };
    }

    /// <summary>
    /// The argument must be a Dictionary&lt;string, object&gt;. Buttons are cleared and hidden
    /// first, so a previous note's buttons do not carry over.
    /// </summary>
    public void initParam(object dict) {
        Dictionary<string, object> data = (Dictionary<string, object>)dict;
        buttons.Clear();
        button0.gameObject.SetActive(false);
        button1.gameObject.SetActive(false);
        button2.gameObject.SetActive(false);

        // get base note data
        if (data.ContainsKey("title")) {
            this.title.text = data["title"].ToString();
        } else {
            this.title.text = string.Empty;
        }

        if (data.ContainsKey("text")) {
            this.note.text = data["text"].ToString();
        } else {
            this.note.text = string.Empty;
        }

        this.escapeToMap = false;
        // Convert.ToBoolean takes a bool or a "true"/"false" string; a missing key leaves the flag
        // false.
        if (data.ContainsKey("escapeToMap") && Convert.ToBoolean(data["escapeToMap"]) == true) {
            this.escapeToMap = true;
        }

        // Only the URL is kept here; Activate starts the download.
        if (data.ContainsKey("pic")) {
            this.picUrl = data["pic"].ToString();
            this.picture.gameObject.SetActive(true);
        } else {
            this.picUrl = null;
            this.picture.gameObject.SetActive(false);
        }

        // get buttons data
        if (data.ContainsKey("buttons")) {
            // Each entry must have "title", "kind" and "param"; a missing one throws
            // KeyNotFoundException from the indexer.
            Dictionary<string, object> buts = (Dictionary<string, object>)data["buttons"];

            foreach (KeyValuePair<string, object> item in buts) {
                Dictionary<string, object> but = (Dictionary<string, object>)item.Value;
                buttons.Add(
                    item.Key,
                    new ExternalNoteButton() {
                        title = but["title"].ToString(),
                        kind = Convert.ToInt16(but["kind"]),
                        param = but["param"].ToString()
                    }
                );
            }

            // Only the keys button0, button1 and button2 get a visible button; other keys are
            // stored but never shown.
            foreach (KeyValuePair<string, ExternalNoteButton> item in this.buttons) {
                var key = item.Key;

                switch (key) {
                    case "button0":
                        this.button0.gameObject.SetActive(true);
                        this.button1Text0.text = item.Value.title;
                        break;
                    case "button1":
                        this.button1.gameObject.SetActive(true);
                        this.button1Text1.text = item.Value.title;
                        break;
                    case "button2":
                        this.button2.gameObject.SetActive(true);
                        this.button1Text2.text = item.Value.title;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The buttons start hidden, and only initParam reveals the ones the payload defines.
    /// </summary>
    void Awake() {
        this.SetDialogConfig(this.dconf);
		button0.gameObject.SetActive (false);
		button1.gameObject.SetActive (false);
		button2.gameObject.SetActive (false);
    }
	
	public void buttonListener (string name) {
        Session.communicationManager.SendExternalNoteButton(name);
        // An unknown name is still reported but otherwise ignored, as is a known button whose kind
        // is not 0, 1 or 2.
        if (this.buttons.ContainsKey(name)) {
            ExternalNoteButton button = this.buttons[name];

            // Kind 0 passes param straight on as the dialog action, for example "escape", which
            // closes the dialog.
            if (button.kind == 0) {
                buttonClick(button.param);
            } else if (button.kind == 1) {
                // Kind 1 broadcasts param as a Messenger event and then closes.
                Messenger.Broadcast(button.param);
                buttonClick("escape");
            } else if (button.kind == 2) {
                // Kind 2 opens param as a URL and then closes.
                App.log("Open " + button.param);
				App.log ("using OpenURL");
				Application.OpenURL (button.param);
				App.log ("using FB code");
				string javascriptCode = "window.top.location.href = '" + button.param + "';";
				buttonClick("escape");
            }
        }
		
	}
	
	public void buttonClick(string name) {
        // This overrides every action name, "escape" included.
        if (this.escapeToMap) {
            name = "jumpToMap";
        }
		dialogCallback(name);
	}

    
    public override void Activate(Action<string> callback) {
        base.Activate(callback);
        dialogCallback = callback;
        gameObject.SetActive(true);
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
        gameObject.transform.localScale = new Vector3(0,0,1);
        StartCoroutine("showHelpDialog");

		// The picUrl used here is the one set by the latest initParam call.
		if (picUrl != null) {
            StartCoroutine(loadPic(picUrl));
		}
    }

    public override void Diactivate() {
        base.Diactivate();
        gameObject.SetActive(false);
    }
	
	private IEnumerator loadPic(string url) {
        // Waits one frame before creating the download.
        yield return null;
        WWW loader = new WWW(url);
		
		// Resumes when the download finishes; SetNativeSize then resizes the image to the
		// texture's pixel size.
		yield return loader;
		picture.texture = loader.texture;
		picture.SetNativeSize();
		loader.Dispose();
	}
}
