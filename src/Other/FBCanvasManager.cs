/*
 * When the game runs as a Facebook canvas page, turns game events into a parameter string for the
 * page and handles the switch to fullscreen. Level start, level end and map reload each set a base
 * string such as action=levelBegin&level=4. Web alerts add or clear an extra suffix and rebuild
 * from the last base. replaceCanvasCode appends the current lives count and the alert suffix, then
 * substitutes the result into a stored Base64 code template.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;

public class FBCanvasManager : MonoBehaviour
{
    /// <summary>
    /// Screen width captured just before the fullscreen switch; correctResolution waits for it to
    /// change.
    /// </summary>
    private int width_NotFullScreen;
    private string alertParams = string.Empty;
    /// <summary>
    /// Last base string passed to replaceCanvasCode. It is saved before lives and alert are
    /// appended, so a rebuild picks up the current lives count.
    /// </summary>
    private string bottomParams = string.Empty;

    void OnEnable()
    {
        Messenger<int>.AddListener("LevelStarted", onLevelStarted);
        Messenger.AddListener("ReloadMap", onReloadMap);
        Messenger<int, LevelResult>.AddListener("LevelCompleted", onLevelCompleted);
        Messenger<string>.AddListener("ShowWebAlert", onShowWebAlert);
        Messenger.AddListener("HideWebAlert", onHideWebAlert);
        Messenger.AddListener("Fullscreen", onFullscreen);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener("LevelStarted", onLevelStarted);
        Messenger.RemoveListener("ReloadMap", onReloadMap);
        Messenger<int, LevelResult>.RemoveListener("LevelCompleted", onLevelCompleted);
        Messenger<string>.RemoveListener("ShowWebAlert", onShowWebAlert);
        Messenger.RemoveListener("HideWebAlert", onHideWebAlert);
        Messenger.RemoveListener("Fullscreen", onFullscreen);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void onFullscreen()
    {
        // When already fullscreen, the player is shown a note instead of a resolution change.
        if (FBScreen.FullScreen)
        {
            Messenger<string, float>.Broadcast("ShowNote", App.text("return_from_fullscreen"), 2f);
        }
        else
        {
            width_NotFullScreen = Screen.width;

            // ALWAYS NEEDED FOR THE FULLSCREEN
            // This prevents the application from stretching
            // A 10 times bigger resolution keeps the picture sharp on large monitors
            FBScreen.SetResolution(GLOBALS.screenWidth * 10, GLOBALS.screenHeight * 10, true);

            StartCoroutine("correctResolution");
        }
    }

    // Unity has lack of any detections of fullscreen. This tries to correct the resolution back to normal
    IEnumerator correctResolution()
    {
        // Yields one frame at a time until the width differs from the stored one.
        while (width_NotFullScreen == Screen.width)
        {
            yield return null;
        }

        FBScreen.SetResolution(Screen.width, Screen.height, true);
        width_NotFullScreen = Screen.width;

    // For poor browsers like Opera Beta on MacBook
        yield return new WaitForSeconds(1f);

        // A second check one second later reapplies the size if the width moved again.
        if(width_NotFullScreen != Screen.width)
        {
            FBScreen.SetResolution(Screen.width, Screen.height, true);
        }
    }

    void onShowWebAlert(string type)
    {
        if (type == "bonusMissing")
        {
            alertParams = "&bonusMissing=yes";
            replaceCanvasCodeWithDefault();
        }

    }
    void onHideWebAlert()
    {
        alertParams = string.Empty;
        replaceCanvasCodeWithDefault();
    }

    void onReloadMap()
    {
        replaceCanvasCode("action=map");
    }

    void onLevelStarted(int level)
    {
        string dp = "action=levelBegin&level=" + level;
        replaceCanvasCode(dp);
    }

    void onLevelCompleted(int level, LevelResult lr)
    {
        // E.g. level 5, score 1200 and 3 stars give action=levelEnd&level=5&score=1200&stars=3,
        // then replaceCanvasCode adds &lives=N.
        string dp = "action=levelEnd&level=" + level + "&score=" + lr.score + "&stars=" + lr.stars;
        replaceCanvasCode(dp);
    }

    void replaceCanvasCodeWithDefault()
    {
        replaceCanvasCode(bottomParams);
    }

    void replaceCanvasCode(string dp)
    {
        // Outside a canvas session, or with web display off, the call returns before bottomParams
        // is updated.
        if (!Session.isFBCanvas || !Session.showWeb)
        {
            return;
        }
        bottomParams = dp;
        int lives = FinanceManager.GetLivesNum();
        dp += "&lives=" + lives + alertParams; 

        StorageManager sm = StorageManager.GetInstance();
        int evalCode = sm.GetEvalCodeNum();

        string strEval = sm.GetEvalCode(evalCode);
        if (strEval != string.Empty)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(strEval);
            string strCode = Encoding.UTF8.GetString(encodedDataAsBytes, 0, encodedDataAsBytes.Length);

            // The template's dynamic_part placeholder is replaced by the assembled parameters.
            strCode = strCode.Replace("dynamic_part", dp);

            App.log("replaceCanvasMap ==========+++++++=== ");
        }
    }
    IEnumerator showframe()
    {
        yield return new WaitForSeconds (2f);
        if (Session.showWeb)
        {
            App.log("Invoke show_ualert_frame");
        }
    }
}
