/*
 * A shild that also holds its request and a type label.
 */
using UnityEngine;
using TMPro;

public class REQshild : Shild {
	public TextMeshPro typeLabel;

	public RequestItem item;
}
