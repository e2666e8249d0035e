// Stand-in for Everyplay (gameplay recording): supported and ready, records nothing, raises its events.
using System;
using UnityEngine;

public static class Everyplay
{
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;

    static bool recording;
    static bool paused;

    static Everyplay()
    {
        Engine.onReset += () => { RecordingStarted = null; RecordingStopped = null; recording = false; paused = false; };
    }

    // The device is always ready: each new listener is told so at once.
    public static event Action<bool> ReadyForRecording
    {
        add { value(true); }
        remove { }
    }

    /// <summary>
    /// Always true in this stub; the real plugin reports whether the device can record.
    /// </summary>
    public static bool IsRecordingSupported()
    {
        return true;
    }

    public static bool IsRecording()
    {
        return recording && !paused;
    }

    public static bool IsPaused()
    {
        return recording && paused;
    }

    /// <summary>
    /// Ignores its argument here; the real plugin applies the length limit.
    /// </summary>
    public static void SetMaxRecordingMinutesLength(int minutes)
    {
    }

    public static void SetMetadata(string key, object value)
    {
    }

    public static void StartRecording()
    {
        recording = true;
        paused = false;
        if (RecordingStarted != null)
        {
            RecordingStarted();
        }
    }

    public static void StopRecording()
    {
        if (!recording)
        {
            return;
        }
        recording = false;
        paused = false;
        if (RecordingStopped != null)
        {
            RecordingStopped();
        }
    }

    public static void PauseRecording()
    {
        paused = recording;
    }

    public static void ResumeRecording()
    {
        paused = false;
    }

    public static void ShowSharingModal()
    {
        Debug.Log("Everyplay: nothing was recorded to share");
    }
}
