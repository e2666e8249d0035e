/*
 * Shows one block of twenty level points on the map at a time and lets the player page between
 * blocks with arrow buttons or a horizontal mouse swipe. Start and reloadMap pick the block from
 * stored progress, then LoadBlock updates the arrows, lays out the points for mobile or web,
 * places decor and shows or hides the ticket. The static currentBlockNum is the shared state, and
 * StarMeter also reads it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapManager : MonoBehaviour {
	public GameObject mapPointPrefab;
	public GameObject decors;
	public Transform leftButtonPlace;
	public Transform rightButtonPlace;
	public GameObject leftButtonPrefab;
	public GameObject rightButtonPrefab;
	public GameObject invateMap;
	public GameObject Ticket;
	public GameObject RequestCommunicator;
	public GameObject FbCommunicator;
	public GameObject fullScreenButton;
	public GameObject horizontalLayoutGroup;

	/// <summary>
	/// Static, so the last viewed block outlives this component and is kept when the map opens
	/// again; -1 means no block is chosen yet, which makes Start derive one from progress.
	/// </summary>
	public static int currentBlockNum = -1;

	private GameObject leftButton;
	private GameObject rightButton;

	private Vector2 firstPressPos;
	private Vector2 currentSwipe;

	/// <summary>
	/// Point objects keyed by point number 1 to 20, created on the first LoadBlock and reused by
	/// later ones.
	/// </summary>
	private Dictionary<int, GameObject> mapPoints = new Dictionary<int, GameObject>();

	// Use this for initialization
	void Awake() {
		if (fullScreenButton != null) {
			fullScreenButton.SetActive(false);
		}
	}

	/// <summary>
	/// Paired with OnDisable so the ReloadMap handler is registered only while this component is
	/// enabled.
	/// </summary>
	void OnEnable() {
		Messenger.AddListener("ReloadMap", reloadMap);
	}

	void OnDisable() {
		Messenger.RemoveListener("ReloadMap", reloadMap);
	}

	void Start () {
		if (GLOBALS.supportFB == false) {
			FbCommunicator.SetActive(false);
			RequestCommunicator.SetActive(false);
		} else {
			FbCommunicator.SetActive(true);
			RequestCommunicator.SetActive(true);
		}

		invateMap.SetActive(false);
		invateMap.GetComponent<ControlButtonManager>().SetActionCallback(buttonClicked);

		if (currentBlockNum == -1) {
			refreshBlockNum();
		}

		LoadBlock(currentBlockNum);

		// Started by name; it polls until friend data arrives and then shows invateMap, which
		// Start hid above.
		StartCoroutine("checkInviteVisibility");

		Session.isGameBusy = false;
	}

	/// <summary>
	/// Checks once a second and keeps running for as long as Session.AllFriendsData stays empty.
	/// </summary>
	private IEnumerator checkInviteVisibility() {
		while (Session.AllFriendsData.Count == 0) {
			yield return new WaitForSeconds(1f);
		}

		invateMap.SetActive(true);
	}

	/// <summary>
	/// Picks the block holding the highest unlocked level, capped at the number of passed blocks.
	/// Example: unlocked level 45 and 1 passed block give 45 / 20 = 2, which is capped to 1.
	/// </summary>
	private void refreshBlockNum() {
		int unlevel = StorageManager.GetInstance().GetUnlockedLevel();
		int passBlock = StorageManager.GetInstance().GetPassedBlocks();
		currentBlockNum = unlevel / 20;
		currentBlockNum = currentBlockNum <= passBlock ? currentBlockNum : passBlock;
	}

	void reloadMap() {
		refreshBlockNum();
		LoadBlock(currentBlockNum);
		App.log("Map is Reloaded. ON FRIENDS REC " + StorageManager.GetInstance().GetUnlockedLevel());
	}
	
	// Update is called once per frame
	void Update () {
		// No press or release is read while ShadowManager.IsActive is true.
		if (ShadowManager.IsActive) {
			return;
		}

		if (Input.GetMouseButtonDown(0)) {
			firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		}

		if (Input.GetMouseButtonUp(0)) {
			// Only horizontal distance counts, in screen pixels: a drag of more than 200 to the
			// right goes to the previous block, more than 200 to the left goes to the next, and
			// shorter drags do nothing.
			currentSwipe = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - firstPressPos;

			//swipe left
			if (currentSwipe.x > 200f)
			{
				buttonClicked("left");
			}
			//swipe right
			if (currentSwipe.x < -200f)
			{
				buttonClicked("right");
			}
		}
	}

	/// <summary>
	/// Shared callback for the arrow buttons, the invite control and swipes; any other string is
	/// ignored.
	/// </summary>
	public void buttonClicked(string type) {
		if (type == "right") { // move to right

			// Moves forward only when the passed count is at least the current block, or for
			// admins. Example: 2 passed blocks while at block 2 gives 2 > 1, so block 3 loads, and
			// LoadBlock then hides the right arrow because 2 < 3.
			if (Session.isAdmin || StorageManager.GetInstance().GetPassedBlocks() > currentBlockNum - 1) {
				currentBlockNum++;
				LoadBlock(currentBlockNum);
			}
		} else if (type == "left") { // move to left
			// Stays at 0 rather than going negative, but still reloads the block.
			currentBlockNum = currentBlockNum == 0 ? currentBlockNum : currentBlockNum - 1;
			LoadBlock(currentBlockNum);
		} else if (type == "inviteFriends") {
			Session.NetworkService.InviteFriends();
		}
	}

	/// <summary>
	/// The left arrow reads currentBlockNum rather than blockNum, so that field must be set first;
	/// every caller passes currentBlockNum.
	/// </summary>
	private void LoadBlock(int blockNum) {
		leftButton = initButton(leftButton, leftButtonPrefab, leftButtonPlace);
		rightButton = initButton(rightButton, rightButtonPrefab, rightButtonPlace);

		if (currentBlockNum == 0) {
			leftButton.SetActive(false);
		} else {
			leftButton.SetActive(true);
		}

		// The right arrow is hidden once the shown block is beyond the passed count, unless the
		// session is admin.
		if (StorageManager.GetInstance().GetPassedBlocks() < blockNum && Session.isAdmin == false) {
			rightButton.SetActive(false);
		} else {
			rightButton.SetActive(true);
		}

		if (GLOBALS.IsMobileScreen) {
			LoadMobilePoints(blockNum);
		} else {
			LoadWebPoints(blockNum);
		}  
		
		decors.GetComponent<DecorConfig>().PlaceDecor(blockNum);

		checkTicketVisibility(blockNum);
	}

	/// <summary>
	/// Builds 4 rows of 5 points, numbered 1 to 20 in row order. A new layout row is made only
	/// while the dictionary does not yet hold 20 points; after that lg stays null and
	/// LoadMobilePoint reuses the stored points.
	/// </summary>
	private void LoadMobilePoints(int blockNum) {
		int num = 1;
		GameObject lg = null;
		for (int i = 0; i < 4; i++) {
			if (mapPoints.Count != 20) {
				lg = (GameObject)Instantiate(horizontalLayoutGroup);
				lg.transform.SetParent(transform, false);
			}
			
			for (int j = 0; j < 5; j++) {
				LoadMobilePoint(lg, blockNum, num++);
			}
		}

	}

	private void LoadWebPoints(int blockNum) {
		for (int i = 1; i < 21; i++) {
			LoadPoint(blockNum, i);
		}
	}

	private void checkTicketVisibility(int blockNum) {
		int passBlock = StorageManager.GetInstance().GetPassedBlocks();
		int unlevel = StorageManager.GetInstance().GetUnlockedLevel();

		// The ticket shows only on the block whose index equals the passed count, and only while
		// FinanceManager.IsPassActive() is true.
		if (blockNum == passBlock && FinanceManager.IsPassActive() == true) {
			Ticket.GetComponent<TicketManager>().Show();
		} else {
			Ticket.GetComponent<TicketManager>().Hide();
		}
	}

	/// <summary>
	/// Creates each button only once and returns the existing one on later calls. Position is set
	/// before parenting, and assigning transform.parent keeps world position, so the button stays
	/// at buttonPlace's spot.
	/// </summary>
	private GameObject initButton(GameObject button, GameObject buttonPrefab, Transform buttonPlace) {
		if (button != null)
            return button;
			
		button = (GameObject)Instantiate(buttonPrefab);
		button.transform.position = buttonPlace.position;
		button.transform.parent = buttonPlace;
		button.GetComponent<ControlButtonManager>().SetActionCallback(buttonClicked);
		button.GetComponent<ControlButtonManager>().IsDialogButton = false;

		return button;
	}

	/// <summary>
	/// With a row object, a new point is made, stored under num and parented without keeping world
	/// position so the layout group places it; without one, num must already be stored or the
	/// lookup throws.
	/// </summary>
	private void LoadMobilePoint(GameObject lg, int blockNum, int num) {
		GameObject point;
		if (lg != null) {
			point = (GameObject)Instantiate(mapPointPrefab);
			point.transform.SetParent(lg.transform, false);
			point.SetActive(true);
			mapPoints.Add(num, point);
		} else {
			point = mapPoints[num];
		}

		// The step data for num is the same in every block; only blockNum differs between blocks.
		MapStepData data = MapStep.data[num];
		point.GetComponent<MobileStepPointManager>().Init(blockNum, num, data);
	}

	/// <summary>
	/// Web layout: each point is reused if stored or else created once, then reparented to the map
	/// object and initialised if it has a StepPointManager.
	/// </summary>
	private void LoadPoint(int blockNum, int num) {
		GameObject point;
        if (mapPoints.ContainsKey(num)) {
            point = mapPoints[num];
        } else {
            point = (GameObject)Instantiate(mapPointPrefab);
			mapPoints.Add(num, point);
        }    

		point.transform.parent = gameObject.transform;

		MapStepData data = MapStep.data[num];
		if (point.GetComponent<StepPointManager>() != null) {
			point.GetComponent<StepPointManager>().Init(blockNum, num, data);
		}
		
	}
}
