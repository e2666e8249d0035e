/*
 * Shows a lives meter. A coroutine started in Start polls FinanceManager every 0.3 seconds. It
 * writes the lives count and either a countdown or the "full" text to whichever world-space and UI
 * labels are assigned, and sets pers, a 0–100 fill value. Update maps pers each frame onto the
 * middle bar's scale and position, the right cap's position and the left cap's alpha.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class HeartMeter : MonoBehaviour {

	public TextMeshPro liveNum;
	public TextMeshPro clock;

	public TextMeshProUGUI mliveNum;
	public TextMeshProUGUI mclock;

	public GameObject hleft;
	public GameObject hmiddle;
	public GameObject hright;

	[Range(0,100)]
	public float pers = 0;

	float maxscale = 2.33f;
	float minpoint  = -0.52f;
	float maxpoint = 0.125f;

	float min_r = -0.49f;
	float max_r = 0.58f;

	float origin_width = 0.9087f;

	// Use this for initialization
	void Start () {

		StartCoroutine("liveWatcher");
	}
	
	// Update is called once per frame
	void Update () {

		updateMeter ();
	}

	IEnumerator liveWatcher(){
		while (true) {
			int livesNum = FinanceManager.GetLivesNum();

			if (mliveNum != null)
				mliveNum.text = livesNum.ToString();
			if (liveNum != null)
				liveNum.text = livesNum.ToString();

			if (livesNum == FinanceManager.maxLivesNum) {
				pers = 100;
				if(clock != null)
					clock.text = App.text("live_num_full");

				if(mclock != null)
					mclock.text = App.text("live_num_full");
			}
			else {


				// Share of the restore interval already elapsed, e.g. 60 seconds left of 300 gives
				// 100 - 20 = 80.
				pers = 100 - ((FinanceManager.secondsLeftToLive / GLOBALS.liveRestoreInterval) * 100);
				// This is reached when no time is left; treat it as no progress toward the next
				// life.
				if (pers >= 100) {
					pers = 0.0f;
				}

				// Each whole life adds 20 points and the partial life adds up to 20 more, e.g. 2
				// lives at 80 gives 40 + 16 = 56.
				pers = (FinanceManager.GetLivesNum() * 20) + (pers / 5.0f);

				if(clock != null)
					clock.text = gameUtils.getClockString (FinanceManager.secondsLeftToLive);

				if(mclock != null)
					mclock.text = gameUtils.getClockString (FinanceManager.secondsLeftToLive);
			}

			yield return new WaitForSeconds (0.3f);
		}
	}


	public void PlusClicked(){
		if(ShadowManager.IsActive == false)
			Messenger.Broadcast("GetMoreLives");
	}

	void updateMeter(){
		// Linear maps from pers, e.g. pers 50 gives scale 1.165 and middle x -0.1975.
		float newScale = maxscale / 100.0f * pers;
		float newMiddleX = minpoint + (maxpoint - minpoint) * pers / 100.0f;

		float newR = min_r + (max_r - min_r) * pers / 100.0f;

		hmiddle.transform.localScale = new Vector3 (newScale, 1.0f, 1.0f);
		
		hmiddle.transform.localPosition = new Vector3 (newMiddleX, hmiddle.transform.localPosition.y, hmiddle.transform.localPosition.z);
		
		hright.transform.localPosition = new Vector3(newR, hright.transform.localPosition.y, hright.transform.localPosition.z);

		// The left cap fades in over the first half and is fully opaque from pers 50.
		hleft.GetComponent<SpriteRenderer> ().color = new Color (1.0f, 1.0f, 1.0f, pers/50.0f);

	}
}
