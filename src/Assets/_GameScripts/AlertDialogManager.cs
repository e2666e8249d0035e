/*
 * An alert that, when shown, slides down by shift over half a second from its resting place, and
 * when hidden snaps back and turns off.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class AlertDialogManager : MonoBehaviour
{
    public TextMeshPro label;

    Vector3 origin;
    float shift;

    /// <summary>
    /// Setup must run before Show or Hide, as it records the resting position both go back to.
    /// </summary>
    public void Setup(float shift)
    {
        this.shift = shift;
        origin = gameObject.transform.localPosition;
        Hide();
    }

    public void SetText(string text)
    {
        label.text = text;
    }

    public void Show()
    {
        // The running tween is killed first, so a repeated Show restarts from the origin instead
        // of stacking.
        HOTween.Kill(gameObject.transform);
        gameObject.transform.localPosition = origin;
        gameObject.SetActive(true);
        HOTween.To(gameObject.transform, 0.5f, "localPosition", new Vector3(origin.x, origin.y - shift, origin.z));
    }

    public void Hide()
    {
        HOTween.Kill(gameObject.transform);
        gameObject.transform.localPosition = origin;
        gameObject.SetActive(false);
    }
}
