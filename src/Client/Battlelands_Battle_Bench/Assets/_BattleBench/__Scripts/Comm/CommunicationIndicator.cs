/*
 * Shows or hides a status panel by toggling its background object, and sets the message on its
 * text mesh.
 */
using UnityEngine;

public class CommunicationIndicator : MonoBehaviour {

    public GameObject bg;
    public TextMesh label;
    public Transform circle;

	// Update is called once per frame
	void Update () {
	}

    public void SetText(string text) {
        label.text = text;
    }

    public void Show() {
        bg.SetActive(true);
    }

    public void Hide() {
        bg.SetActive(false);
    }
}
