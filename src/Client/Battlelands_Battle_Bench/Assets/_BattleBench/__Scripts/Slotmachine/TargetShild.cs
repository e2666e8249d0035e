/*
 * Fills a target badge with a sprite and a label, optionally marking it with a check or with a
 * cross on the disabled background.
 */
using UnityEngine;
using TMPro;

public class TargetShild : MonoBehaviour {
    public Transform targetPlace;
    public TextMeshPro label;

    public GameObject bgEnabled;
    public GameObject bgDisabled;
    public GameObject check;
    public GameObject cross;

    GameObject target;

    private void addTarget(GameObject targetPrefab, float scale) {
        // Only the first call creates the sprite; later calls keep it and ignore their prefab and
        // scale.
        if (target == null) {
            target = (GameObject)Instantiate(targetPrefab);
            target.transform.position = targetPlace.position;
            target.transform.parent = targetPlace;
            // Multiplies the prefab's own scale rather than replacing it.
            target.transform.localScale = target.transform.localScale * scale;

            SpriteRenderer sp = target.GetComponent<SpriteRenderer>();
            // Puts the sprite on the Dialogs layer so it draws with the dialog.
            sp.sortingLayerName = "Dialogs";
            sp.sortingOrder = 2;
        }
    }

    private void addText(string text) {
        label.text = text;
    }

    public void ShowContent(GameObject targetPrefab, string text, float scale = 1f, bool showChecker = false, bool enabled = true) {
        addTarget(targetPrefab, scale);
        addText(text);

        // Resets to the enabled look with no marks, so an earlier check or cross never carries
        // over.
        bgDisabled.SetActive(false);
        bgEnabled.SetActive(true);
        check.SetActive(false);
        cross.SetActive(false);

        if (showChecker) {
            // enabled only matters when showChecker is true.
            if (enabled) {
                    check.SetActive(true);
            }
            else {
                cross.SetActive(true);
                bgDisabled.SetActive(true);
                bgEnabled.SetActive(false);
            }
        }
    }
}
