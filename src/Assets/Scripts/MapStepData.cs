/*
 * Holds one map point's position and its pointer and marker directions.
 */
using UnityEngine;

public class MapStepData {
	public Vector2 loc;
	public string pointer;
	public string marker;
}
