/*
 * Lays out shild rows from one template as children of the panel, each one shildStep below the
 * last, and tracks them for selection. Subclasses add rows through addShild. CleanShilds destroys
 * them all, so the next row added starts at the top again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShildPanel : MonoBehaviour {
	public GameObject shildPrefab;
	public float shildStep = 0.6f;

	protected List<Shild> shilds = new List<Shild>();

	protected Shild addShild(string objName, string uid, string name, bool selected) {
		GameObject obj = (GameObject)Instantiate(shildPrefab);
		obj.name = objName;
		obj.transform.parent = gameObject.transform;
		// Row n sits at y = -n × shildStep: with the default 0.6, the third row (n = 2) is at
		// -1.2.
		obj.transform.localPosition = new Vector3(0, -shilds.Count * shildStep, 0);
		obj.SetActive(true);

		Shild shild = obj.GetComponent<Shild>();
		shild.Init(uid, name, selected);
		shilds.Add(shild);
		return shild;
	}

	public void CleanShilds() {
		foreach (Shild shild in shilds) {
			Destroy(shild.gameObject);
		}
		shilds = new List<Shild>();
	}

	public bool isSelectedAll() {
		// An empty panel never counts as all selected.
		return shilds.Count > 0 && GetSelectedNum() == shilds.Count;
	}

	public int GetSelectedNum() {
		return shilds.FindAll(x => x.isSelected).Count;
	}

	public bool SelectAll() {
		// Toggles: if every row is selected, all are cleared, otherwise all are selected; returns
		// the new state.
		bool state = !isSelectedAll();
		foreach (Shild shild in shilds) {
			shild.SetSelected(state);
		}
		return state;
	}

	public List<string> GetSelectedUids() {
		return shilds.FindAll(x => x.isSelected).ConvertAll(x => x.uid);
	}
}
