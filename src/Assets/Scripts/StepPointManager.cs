/*
 * One level point on the map. Init sets its number, position and look from the stored progress,
 * and a click starts that level when allowed. status holds its state: -1 locked, 0 current, 1
 * passed. It decides which background, stars and photo marker show, and whether a click goes
 * through.
 */
using UnityEngine;

public class StepPointManager : MonoBehaviour {
	public GameObject passedBg;
	public GameObject currentBg;
	public GameObject disabledBg;
	public GameObject[] activeStars;
	public TMPro.TextMeshPro label;
	public PhotoMarker photoMarker;

	private int levelNum;
	private int status = -1;

	public void Init(int blockNum, int num, MapStepData data) {
		// Blocks hold 20 levels: block 2, point 5 is level 45, named level45.
		levelNum = blockNum * 20 + num;
		gameObject.name = "level" + levelNum;
		gameObject.transform.position = new Vector3(data.loc.x, data.loc.y, 0f);
		gameObject.SetActive(true);

		int curLvl = StorageManager.GetInstance().GetUnlockedLevel();
		int passBlock = StorageManager.GetInstance().GetPassedBlocks();

		// Locked when past the unlocked level or in a block not yet passed; e.g. with 1 passed
		// block, all of block 2 stays locked even at unlocked level 45.
		if (levelNum > curLvl || passBlock < blockNum) {
			status = -1;
		} else if (levelNum < curLvl) {
			status = 1;
		} else {
			status = 0;
		}

		passedBg.SetActive(status == 1);
		currentBg.SetActive(status == 0);
		disabledBg.SetActive(status == -1);
		label.text = levelNum.ToString();

		// Only passed levels show stars, one object per star, at most three.
		int stars = status == 1 ? StorageManager.GetInstance().GetLevelResult(levelNum).stars : 0;
		for (int i = 0; i < 3; i++) {
			activeStars[i].SetActive(stars > i);
		}

		photoMarker.gameObject.SetActive(status == 0);
		if (status == 0) {
			photoMarker.Show(data.marker);
			// The player's photo shows only once it is in Session.profilePic.
			if (Session.profilePic.ContainsKey(Session.uid)) {
				photoMarker.SetPhotoSprite(Session.profilePic[Session.uid]);
			}
		}
	}

	void OnMouseUpAsButton() {
		if (ShadowManager.IsActive) {
			return;
		}

		// With no lives, a click broadcasts GetMoreLives instead of starting the level.
		if (StorageManager.GetInstance().GetLivesNum() == 0) {
			Messenger.Broadcast("GetMoreLives");
			return;
		}

		// Locked points start only in an admin session.
		if (status > -1 || Session.isAdmin == true) {
			LevelManager.StartNewLevel(Session.levelSceneName, levelNum);
		}
	}
}
