/*
 * Creates one hidden copy of each oasis, lake and flower prefab under this object, then lays out
 * decor for a block number. PlaceDecor hides every copy and, for each fixed spot, reads that
 * spot's vary list at blockNum modulo its length to pick which copy to show there. A -1 entry or
 * an index beyond the prefab count leaves the spot empty. Copies are reused, so if two spots
 * choose the same copy in one call, it ends up at the later spot. Awake must run before
 * PlaceDecor, or there are no copies to show.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecorConfig : MonoBehaviour
{
	public GameObject[] oasisPrefab;
	/// <summary>
	/// Pooled instances in prefab order; the numbers in oplaces' vary lists index into this list.
	/// </summary>
	List<GameObject> oasis = new List<GameObject>();
	public GameObject[] lakePrefab;
	List<GameObject> lake = new List<GameObject>();
	public GameObject[] flowerPrefab;
	List<GameObject> flower = new List<GameObject>();

	/// <summary>
	/// Oasis spots; e.g. blockNum 17 on the first spot gives 17 % 15 = 2, vary[2] = 2, so oasis[2]
	/// is shown at (3.32, 4.40).
	/// </summary>
	List<PlaceConf> oplaces = new List<PlaceConf> () {
		new PlaceConf(){ loc = new Vector2(3.32f,4.40f), vary = new List<int>(){ 0, 1, 2, 3, 4,-1,5, 0, 2, 1, 5, 3, 0, 2, 6}
		},
		new PlaceConf(){ loc = new Vector2(5f,1.86f), vary = new List<int>(){ 3, 2, 1, 6, 3, 2, 3, 6, 7, 8, 4, 2, 4, 6, 0}
		},
		new PlaceConf(){ loc = new Vector2(7f,3.9f), vary = new List<int>(){ 2, 4, 3, 5, 7, 0, 4, 2, 3, 7, 1, 0, 6, 3, 2}
		},
		new PlaceConf(){ loc = new Vector2(2.3f, 0.87f), vary = new List<int>(){ 12, 7, 9, 7, 10, 11,-1, 7, 12, 14, 13, 8, 9, 7, 10}
		},
	};
	/// <summary>
	/// Lake spots; their many -1 entries leave a spot empty for those block numbers.
	/// </summary>
	List<PlaceConf> olake = new List<PlaceConf> () {
		new PlaceConf(){ loc = new Vector2(4.07f, 0.58f), vary = new List<int>(){ 1,-1,-1, 2,-1, 0, 2, 3,-1, 2}
		},
		new PlaceConf(){ loc = new Vector2(8f, 0.9f), vary = new List<int>(){ 2,-1,-1,-1, 3,-1, 0,-1,-1, 4}
		},
		new PlaceConf(){ loc = new Vector2(6f, 1f), vary = new List<int>(){ -1, 7, 0,-1,-1, 2,-1, 0,-1, 1}
		},
		new PlaceConf(){ loc = new Vector2(1.66f, 5.3f), vary = new List<int>(){ 4, 10, 2, 0, 2,-1, 3, 7, 1, 8}
		},
		new PlaceConf(){ loc = new Vector2(6.75f, 5.22f), vary = new List<int>(){ 5, 2, 5, 9, 4, 8, 6, 4, 8, 3}
		},
		new PlaceConf(){ loc = new Vector2(4.8f, 3.9f), vary = new List<int>(){ 11, 8, 10, 6, 7,-1, 4, 9, 2, 5}
		},
	};
	/// <summary>
	/// Flower spots, each with an 11-entry cycle.
	/// </summary>
	List<PlaceConf> oflower = new List<PlaceConf> () {
		new PlaceConf(){ loc = new Vector2(3.07f, 0.58f), vary = new List<int>(){ 1, 3, 8, 2, 8, 0, 2, 3, 5, 2, 0}
		},
		new PlaceConf(){ loc = new Vector2(7f, 1.9f), vary = new List<int>(){ 2, 0, 1, 3, 5,4,0,6,4, 4, 1}
		},
		new PlaceConf(){ loc = new Vector2(6.5f, 1.5f), vary = new List<int>(){ 6, 7, 0, 1, 0, 2, 1, 0, 3, 1, 2}
		},
		new PlaceConf(){ loc = new Vector2(2.16f, 4.3f), vary = new List<int>(){ 4, 1, 2, 0, 2, 3, 3, 7, 1, 8, 3}
		},
		new PlaceConf(){ loc = new Vector2(6.25f, 5.72f), vary = new List<int>(){ 5, 2, 5, 9, 4, 8, 6, 4, 8, 3, 4}
		},
		new PlaceConf(){ loc = new Vector2(3.3f, 3.2f), vary = new List<int>(){ 3, 4, 6, 4, 6, 1, 5, 1, 7, 0, 5}
		},
		new PlaceConf(){ loc = new Vector2(3.8f, 4.2f), vary = new List<int>(){ 0, 8, 3, 6, 7, 5, 4, 8, 2, 5, 6}
		},
	};

	void Awake ()
	{
		// Fills the pool only when it is empty, so existing copies are not duplicated.
		if (oasis.Count == 0) {
			foreach (GameObject prefab in oasisPrefab) {
				GameObject go = (GameObject)Instantiate (prefab);

				// Parented to this object and kept inactive until PlaceDecor chooses them.
				go.transform.parent = gameObject.transform;
				go.SetActive (false);

				oasis.Add (go);
			}
		}
		if (flower.Count == 0) {
			foreach (GameObject prefab in flowerPrefab) {
				GameObject go = (GameObject)Instantiate (prefab);

				go.transform.parent = gameObject.transform;
				go.SetActive (false);

				flower.Add (go);
			}
		}
		if (lake.Count == 0) {
			foreach (GameObject prefab in lakePrefab) {
				GameObject go = (GameObject)Instantiate (prefab);

				go.transform.parent = gameObject.transform;
				go.SetActive (false);

				lake.Add (go);
			}
		}
	}

	void onDisable ()
	{
		oasis = new List<GameObject> ();
		lake = new List<GameObject> ();
		flower = new List<GameObject> ();
	}

	void Start ()
	{

	}

	void Update ()
	{

	}
	public void PlaceDecor (int blockNum)
	{
		// Clears the previous block's layout first, so any copy no spot picks this time stays
		// hidden.
		hideAll ();

		foreach (PlaceConf pf in oplaces) {
			putInLocation(blockNum, pf, oasis);
		}
		foreach (PlaceConf pf in olake) {
			putInLocation (blockNum, pf, lake);
		}
		foreach (PlaceConf pf in oflower) {
			putInLocation(blockNum, pf, flower);
		}
	}
	void putInLocation(int blockNum, PlaceConf pc, List<GameObject> art){
		// Wraps blockNum onto this spot's cycle; blockNum must be non-negative and vary non-empty,
		// since C# % keeps the sign and fails on zero.
		int ii = blockNum % pc.vary.Count;
		int selInd = pc.vary [ii];

		// Skips -1 and any index past the pool size, e.g. lake index 11 when fewer lake prefabs
		// are set.
		if (selInd > -1 && selInd < art.Count) {
			// Uses the spot's x and y and puts the copy at z 0.
			art [selInd].transform.position = new Vector3 (pc.loc.x, pc.loc.y, 0.0f);
			art [selInd].SetActive (true);
		}
	}

	void hideAll ()
	{
		foreach (GameObject art in oasis) {
			art.SetActive (false);
		}
		foreach (GameObject art in lake) {
			art.SetActive (false);
		}
		foreach (GameObject art in flower) {
			art.SetActive (false);
		}
	}

}
