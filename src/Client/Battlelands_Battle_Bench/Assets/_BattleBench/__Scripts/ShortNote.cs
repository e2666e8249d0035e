/*
 * Shows a text note that drops four units with a bounce over half a second, then after delay
 * seconds bounces back up. Killing existing tweens first lets a new call replace a running
 * animation.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class ShortNote : MonoBehaviour {
    public TextMeshPro note;


    public void ShowNote(string text, float delay = 5) {
        note.text = text;
        Vector3 DOWN = new Vector3(-UnityEngine.Screen.width / 2f + 2.2f, -UnityEngine.Screen.height/2f + 3f, 0);
        Vector3 HERE = new Vector3(-UnityEngine.Screen.width / 2f + 2.2f, -UnityEngine.Screen.height/2f + 7f, 0);
        HERE.z = 0;
        gameObject.transform.localPosition = HERE;
        HOTween.Kill(gameObject.transform);
        HOTween.To(gameObject.transform, 0.5f, "localPosition", DOWN, false, EaseType.EaseOutBounce, 0);
        HOTween.To(gameObject.transform, 0.5f, "localPosition", HERE, false, EaseType.EaseOutBounce, delay);

    }
}
