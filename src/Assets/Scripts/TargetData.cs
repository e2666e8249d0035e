/*
 * A target's type and kind, current and maximum counts, and prefab.
 */
using UnityEngine;

public class TargetData
{
	public string type;
	public string kind;
	public int num;
	public int maxNum;
	public GameObject prefab;
}
