/*
 * Shows one level point on the map and reacts to taps on it. Init works out the level number and
 * compares it with the stored unlocked level and passed block count. From that it shows the
 * disabled, passed or current background and label, and sets status to -1, 1 or 0. A coroutine
 * started in Start pulses the highlight's alpha only while status is 0, and PointClicked uses the
 * same status to decide whether the level may start.
 */
using UnityEngine;
using System.Collections;

public class MobileStepPointManager : MonoBehaviour {
	public GameObject passedBg;
	public GameObject currentBg;
	public GameObject disabledBg;
	public GameObject highlightBg;
	public GameObject[] activeStars;
	public TMPro.TextMeshProUGUI passedLabel;
	public TMPro.TextMeshProUGUI currentLabel;
	public TMPro.TextMeshProUGUI disabledLabel;

	private int levelNum;
	/// <summary>
	/// -1 disabled, 0 current, 1 passed.
	/// </summary>
	private int status = -1;

	// Use this for initialization
	void Start () {
		StartCoroutine("highlightCurrent");
	}

	IEnumerator highlightCurrent() {
		while(true) {
			if (status == 0) {
				Color oldColor = highlightBg.GetComponent<UnityEngine.UI.Image>().color;
				// Alpha follows Perlin noise over time, in roughly 0..1, and is refreshed every
				// 0.1 seconds, so the current point flickers softly.
				highlightBg.GetComponent<UnityEngine.UI.Image>().color = new Color(oldColor.r, oldColor.g, oldColor.b, Mathf.PerlinNoise(Time.time * 1f, 0f));
			}
			
			yield return new WaitForSeconds(0.1f);
		}
	}

	public void Init(int blockNum, int num, MapStepData data) {
		// Twenty levels per block, e.g. blockNum 2 and num 5 give level 45.
		levelNum = blockNum * 20 + num;

		int curLvl = StorageManager.GetInstance().GetUnlockedLevel();
		int passBlock = StorageManager.GetInstance().GetPassedBlocks();
		GameObject point;
		TMPro.TextMeshProUGUI text;

		// Resets every visual first so a repeated Init on the same point leaves nothing from its
		// previous state visible.
		hideAll();

		// An unpassed block disables the point even when its number is below the unlocked level.
		if (levelNum > curLvl || passBlock < blockNum) {
			point = disabledBg;
			text = disabledLabel;
			status = -1;
		} else if (levelNum < curLvl) {
			point = passedBg;
			text = passedLabel;
			status = 1;
			updateStars(levelNum);
		} else {
			point = currentBg;
			text = currentLabel;
			status = 0;
			highlightBg.SetActive(true);
		}

		point.SetActive(true);
		text.text = levelNum.ToString();
		text.gameObject.SetActive(true);
	}

	private void updateStars(int levelNum) {
		LevelResult res = StorageManager.GetInstance().GetLevelResult(levelNum);
		for (int i = 0; i < 3; i++) {
			// Stars are lit for indices below the stored count, e.g. 2 stars light indices 0 and
			// 1; activeStars needs at least three entries.
			if (res.stars > i) {
				activeStars[i].SetActive(true);
			}
		}
	}

	public void PointClicked() {
		if (ShadowManager.IsActive) {
			return;
		}

		// The lives check comes before the status check, so zero lives blocks even admin starts.
		if (StorageManager.GetInstance().GetLivesNum() == 0) {
			Messenger.Broadcast("GetMoreLives");
			return;
		}

		// Admins may start disabled points too.
		if (status > -1 || Session.isAdmin == true) {
			LevelManager.StartNewLevel(Session.levelSceneName, levelNum);
		}
	}

	private void hideAll() {
		passedBg.SetActive(false);
		currentBg.SetActive(false);
		disabledBg.SetActive(false);
		highlightBg.SetActive(false);
		passedLabel.gameObject.SetActive(false);
		currentLabel.gameObject.SetActive(false);
		disabledLabel.gameObject.SetActive(false);
		for (int i = 0; i < 3; i++) {
			activeStars[i].SetActive(false);
		}
	}
}
