/*
 * Holds the fixed layout of the twenty points of a map block, keyed by point number 1 to 20 to
 * match the numbers MapManager uses when it looks up data for each point. The static constructor
 * runs once, before data is first read, and fills a local dictionary that it assigns to data only
 * after all entries are added. Each entry gives a position in loc and two direction words, pointer
 * and marker, drawn from top, right, left and bottom.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapStep {
	public static Dictionary<int, MapStepData> data;

	static MapStep() {
		// Add throws on a repeated key, so each number appears once; any number outside 1 to 20 is
		// absent, and indexing data with it throws.
		Dictionary<int, MapStepData> tm = new Dictionary<int, MapStepData>();
		tm.Add(1, new MapStepData {loc = new Vector2(0.84f, 0.62f), pointer="top", marker="right"});
		tm.Add(2, new MapStepData {loc = new Vector2(1.55f, 1.7f), pointer="right", marker="top"});
		tm.Add(3, new MapStepData {loc = new Vector2(1.28f, 3.06f), pointer="top", marker="right"});
		tm.Add(4, new MapStepData {loc = new Vector2(1.28f, 4.27f), pointer="top", marker="right"});
		tm.Add(5, new MapStepData {loc = new Vector2(2.3f, 3.43f), pointer="top", marker="right"});
		tm.Add(6, new MapStepData {loc = new Vector2(2.48f, 2.51f), pointer="top", marker="right"});
		tm.Add(7, new MapStepData {loc = new Vector2(3.08f, 1.16f), pointer="top", marker="right"});
		tm.Add(8, new MapStepData {loc = new Vector2(3.86f, 2.18f), pointer="top", marker="right"});
		tm.Add(9, new MapStepData {loc = new Vector2(3.79f, 3.5f), pointer="top", marker="right"});
		tm.Add(10, new MapStepData {loc = new Vector2(4.54f, 4.54f), pointer="left", marker="right"});
		tm.Add(11, new MapStepData {loc = new Vector2(5.64f, 3.93f), pointer="left", marker="right"});
		tm.Add(12, new MapStepData {loc = new Vector2(5.27f, 3.03f), pointer="left", marker="right"});
		tm.Add(13, new MapStepData {loc = new Vector2(5.78f, 2.2f), pointer="left", marker="right"});
		tm.Add(14, new MapStepData {loc = new Vector2(5.12f, 1.02f), pointer="top", marker="bottom"});
		tm.Add(15, new MapStepData {loc = new Vector2(6.27f, 0.46f), pointer="top", marker="right"});
		tm.Add(16, new MapStepData {loc = new Vector2(6.97f, 1.11f), pointer="left", marker="right"});
		tm.Add(17, new MapStepData {loc = new Vector2(7.55f, 1.94f), pointer="top", marker="left"});
		tm.Add(18, new MapStepData {loc = new Vector2(7.75f, 2.86f), pointer="top", marker="left"});
		tm.Add(19, new MapStepData {loc = new Vector2(8.02f, 3.86f), pointer="left", marker="right"});
		tm.Add(20, new MapStepData {loc = new Vector2(8.35f, 4.78f), pointer="left", marker="bottom"});

		data = tm;
	}
}
