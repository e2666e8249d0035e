/*
 * Draws a bar for the stars earned in the block MapManager shows, out of 60. A coroutine polls the
 * stored count every 0.3 seconds and writes the label and pers, and Update redraws the bar from
 * pers every frame, so the bar can lag storage by up to that interval.
 */
using UnityEngine;
using System.Collections;

public class StarMeter : MonoBehaviour {

	public TMPro.TextMeshPro starNum;
	public GameObject hleft;
	public GameObject hmiddle;
	public GameObject hright;
	public GameObject hlight;
	/// <summary>
	/// The slider range only limits inspector edits; starWatcher overwrites pers with the stored
	/// count.
	/// </summary>
	[Range (0.0f, 60.0f)]
	public float pers;

	private float maxscale = 1.7f;
	private float minpoint = -0.23f;
	private float maxpoint = 0.25f;
	private float min_r = -0.2f;
	private float max_r = 0.73f;
	private float origin_width = 0.9087f;

	// Use this for initialization
	void Start () {
		StartCoroutine("starWatcher");
	}
	
	// Update is called once per frame
	void Update () {
		updateMeter();
	}

	IEnumerator starWatcher() {
		while(true) {
			int stars = StorageManager.GetInstance().GetBlockStarsNum(MapManager.currentBlockNum);
			starNum.text = stars + "/60";
			pers = stars;
			yield return new WaitForSeconds(0.3f);
		}
	}

	/// <summary>
	/// At 0 every bar part is hidden. Otherwise each value grows linearly with pers / 60: at 30
	/// stars the middle scale is 0.85, its x is -0.23 + 0.48 × 0.5 = 0.01, the right end sits at
	/// -0.2 + 0.93 × 0.5 = 0.265 and the highlight scale is 0.85 / 1.18 ≈ 0.72.
	/// </summary>
	private void updateMeter() {
		if (pers == 0) {
			hleft.SetActive(false);
			hmiddle.SetActive(false);
			hright.SetActive(false);
			hlight.SetActive(false);
			return;
		} else {
			hleft.SetActive(true);
			hmiddle.SetActive(true);
			hright.SetActive(true);
			hlight.SetActive(true);
		}

		float ps = maxscale / 60 * pers;
		float ppoint = minpoint + (maxpoint - minpoint) * pers / 60;
		float rpoint = min_r + (max_r - min_r) * pers / 60;

		hmiddle.transform.localScale = new Vector3(ps, 1, 1);
		hmiddle.transform.localPosition = new Vector3(ppoint, hmiddle.transform.localPosition.y, hmiddle.transform.localPosition.z);

		hright.transform.localPosition = new Vector3(rpoint, hright.transform.localPosition.y, hright.transform.localPosition.z);
		hlight.transform.localScale = new Vector3(ps / 1.18f, 1, 1);
		hlight.transform.localPosition = new Vector3(ppoint - 0.02f, hlight.transform.localPosition.y, hlight.transform.localPosition.z);

		// Alpha is pers / 40, so 30 stars give 0.75, and it reaches 1 at 40 stars.
		hlight.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, pers / 40);
	}
}
