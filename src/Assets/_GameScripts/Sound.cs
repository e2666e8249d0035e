using UnityEngine;

// no audio device: a played sound is written to the log (nothing when the player turned sound off)
public class Sound
{
    public static void Play(string name, float volume = 1f)
    {
        if (StorageManager.GetInstance().IsSoundOff())
        {
            return;
        }
        Debug.Log("Sound: " + name);
    }
}
