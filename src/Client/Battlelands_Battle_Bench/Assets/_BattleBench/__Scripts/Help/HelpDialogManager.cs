/*
 * Base dialog behind the help windows that serves the IDialog calls. A subclass stores its config
 * through SetDialogConfig. Opening and closing are reported by the config's name when a GA
 * instance exists. showHelpDialog scales the window in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class HelpDialogManager : MonoBehaviour, IDialog {
    DialogConfData conf;
    public HelpMeta[] tips;
	
    protected void SetDialogConfig(DialogConfData dc) {
        conf = dc;
    }

    public DialogConfData GetDialogConfig() {
        // Stamps the current object onto the config on each call, so SetDialogConfig must run
        // first.
        conf.gameObject = gameObject;
        return conf; 
    }

    public virtual void Activate(System.Action<string> callback) {
        GA ga = GA.getInstance();
        if (ga != null)
            ga.OnDialogOpen(conf.name);
    }

    protected IEnumerator showHelpDialog() {
        // After 0.2s, grows to the screen scale factor over one second.
        yield return new WaitForSeconds(0.2f);
        float scale = GLOBALS.screenScaleFactor;
        HOTween.To (gameObject.transform, 1.0f, "localScale", new Vector3 (scale, scale, scale));
    }
	
    public virtual void Diactivate() {
        GA ga = GA.getInstance();
        if (ga != null)
            ga.OnDialogClose(conf.name);
    }

    public virtual void ButtonClicked(string name) {
    }
}
