/*
 * Keeps a recording control panel in step with Everyplay. It listens to the static recording
 * events to show or hide the panel and turns button names into pause, resume and stop calls. A
 * coroutine makes the recording indicator blink and swaps the pause and record buttons.
 * FixedUpdate resizes the panel whenever the screen scale factor changes.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class RecordingPanel : MonoBehaviour {
    public GameObject recordingPanel;
    public GameObject recording;
    public GameObject record;
    public GameObject pause;
    public GameObject stop;

    private bool isPausing;
    bool isRecordStarted;
    float currentScale = 0;

    // Use this for initialization
    void Start () {
        if (!EveryPlayManager.isEveryPlayEnabled()) {
            recordingPanel.SetActive(false);
        }
        StartCoroutine("buttonsStatus");

        isPausing = Everyplay.IsPaused();
        recordingPanel.SetActive(Everyplay.IsRecording());
        
        // These static events hold this object, so OnDestroy must unsubscribe them.
        Everyplay.RecordingStarted += onRecordStarted;
        Everyplay.RecordingStopped += onRecordingStopped;
    }

    void OnDestroy() {
        Everyplay.RecordingStarted -= onRecordStarted;
        Everyplay.RecordingStopped -= onRecordingStopped;
    }

    void onRecordStarted() {
        isRecordStarted = true;
        // Unity's null check is also true for a destroyed object, so in that case the handler
        // removes itself.
        if (recordingPanel != null)
        {
            recordingPanel.SetActive(true);
        }
        else {
            Everyplay.RecordingStarted -= onRecordStarted;
        }
    }

    void onRecordingStopped() {
        isRecordStarted = false;
        if (this != null)
        {
            recordingPanel.SetActive(false);
        }
        else {
            Everyplay.RecordingStopped -= onRecordingStopped;
        }
    }
	
	// Update is called once per frame
	void Update () {
            
	}

    void FixedUpdate() {
        if (currentScale != GLOBALS.screenScaleFactor) {
            currentScale = GLOBALS.screenScaleFactor;
            gameObject.transform.localScale = new Vector3(1, 1, 1) * currentScale;
        }
    }

    public void ClickingBUtton(string name)
    {
        App.log(name);

        if (name == "pause") {
            Everyplay.PauseRecording();
            isPausing = true;
        }
        else if (name == "record") {
            Everyplay.ResumeRecording();
            isPausing = false;
        }
        else if (name == "stop") {
            Everyplay.StopRecording();
            isPausing = false;
            isRecordStarted = false;
            // Hides the panel right away instead of waiting for the stopped event.
            recordingPanel.SetActive(false);
        }
        else if (name == "recording") {
            if (isPausing){
                Everyplay.ResumeRecording();
                isPausing = false;
            }
            else {
                Everyplay.PauseRecording();
                isPausing = true;
            }
        }

    }

    IEnumerator buttonsStatus()
    {
        float alpha = 1.0f;
        int sign = -1;

        while (true)
        {
            if (isPausing)
            {
                alpha = 0.3f;
            }
            else
            {
                // Steps 0.1 every 0.1s: from 1 down until below 0.2, then back up, clamped at 1,
                // for a blink of about two seconds. When paused it holds at 0.3.
                alpha += 0.1f * sign;
                if (alpha < 0.2f)
                {
                    sign = 1;
                }
                if (alpha > 1.0f)
                {
                    alpha = 1.0f;
                    sign = -1;
                }
            }

            Color cc = recording.GetComponent<Image>().color;
            cc.a = alpha;

            recording.GetComponent<Image>().color = cc;

            // When paused the record button is shown so recording can be resumed; otherwise the
            // pause button is shown.
            if (isPausing)
            {
                pause.SetActive(false);
                record.SetActive(true);
            }
            else
            {
                pause.SetActive(true);
                record.SetActive(false);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
