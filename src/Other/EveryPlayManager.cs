/*
 * Ties Everyplay gameplay recording to level completion. When a level ends while recording or
 * paused, it tags the clip with level, score and stars, marks RecordIsReady and stops recording
 * three seconds later. Recording availability comes from the ReadyForRecording event, and
 * isEveryPlayEnabled combines it with device support and an unlocked level above 6.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class EveryPlayManager : MonoBehaviour
{
    public static bool RecordIsReady;
    static bool recordingAvailable = false;

    void Start()
    {
        Everyplay.SetMaxRecordingMinutesLength(10);
    }

    void OnEnable()
    {
        Everyplay.ReadyForRecording += readyForRecordingEvent;
        Messenger<int, LevelResult>.AddListener("LevelCompleted", onLevelCompleted);
    }

    void OnDisable()
    {
        Messenger<int, LevelResult>.RemoveListener("LevelCompleted", onLevelCompleted);

        Everyplay.ReadyForRecording -= readyForRecordingEvent;
    }

    void onLevelCompleted(int num, LevelResult result)
    {
        if (Everyplay.IsRecording() || Everyplay.IsPaused())
        {
            RecordIsReady = true;
            Everyplay.SetMetadata("level", num);
            Everyplay.SetMetadata("score", result.score);
            Everyplay.SetMetadata("stars", result.stars);
            // The 3-second coroutine keeps recording briefly before StopRecording.
            StartCoroutine("shortDelayForDialog");
        }
    }

    void Update()
    {
    }

    IEnumerator shortDelayForDialog()
    {
        yield return new WaitForSeconds(3f);
        Everyplay.StopRecording();
    }

    public static bool isEveryPlayEnabled()
    {
        return (Everyplay.IsRecordingSupported() && recordingAvailable) && StorageManager.GetInstance().GetUnlockedLevel() > 6; // First 6 levels without
    }

    void readyForRecordingEvent(bool flag)
    {
        recordingAvailable = flag;
    }

}
