/*
 * A selectable row: the check mark's visibility follows isSelected through SetSelected, and a
 * click toggles it.
 */
using UnityEngine;
using TMPro;

public class Shild : MonoBehaviour {
	public TextMeshPro nameLabel;
	public GameObject checkMark;

	public string uid;
	public bool isSelected;

	public void Init(string uid, string name, bool selected) {
		this.uid = uid;
		nameLabel.text = name;
		SetSelected(selected);
	}

	public void SetSelected(bool flag) {
		isSelected = flag;
		checkMark.SetActive(flag);
	}

	/// <summary>
	/// Unity calls this on release over the collider that was pressed.
	/// </summary>
	void OnMouseUpAsButton() {
		SetSelected(!isSelected);
	}
}
