/*
 * Adds shilds keyed by uid and named after the person's name.
 */
using UnityEngine;

public class FSpanel : ShildPanel {

	public void AddShild(string uid, string name, bool selected) {
		addShild(name, uid, name, selected);
	}
}
