/*
 * Builds a vertical stack of leaderboard shilds for the current level: the player's own entry,
 * friends' entries ranked by score, and invite entries for friends who can still be invited. In
 * standalone mode only the player's stored result is shown. Otherwise friends' results from
 * Session.levelResultsData are merged with it, and if they are absent a coroutine requests them
 * and redraws when they arrive. Each redraw destroys the previous shilds first, and a placement
 * coroutine re-lays them out every second.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;


public class LeaderboardPanelManager: MonoBehaviour {
	
	public GameObject shildPrefab;
	public GameObject inviteButtonPrefab;
	
	public Transform shildAnchor;
	public Transform inviteSubpanelPlace;
	GameObject inviteButton;
	/// <summary>
	/// Vertical gap between consecutive shilds; the fifth shild (index 4) gets an extra
	/// fifthShildMargin below it.
	/// </summary>
	private float shildStep = 0.775f;
	private float fifthShildMargin = 0.1f;
	
	private List<GameObject> shilds = new List<GameObject>();
	
	GameObject fbConnect;
	
	private int levelNum;
	
	void Start() {
		LevelProgressData lpd = LevelManager.GetLevelProgressData();
		
		ShowLevelLeaderboard(lpd.levelNum);
		StartCoroutine("watchForConnection");
		
		inviteButton = (GameObject)Instantiate (inviteButtonPrefab);
		inviteButton.transform.parent= inviteSubpanelPlace;
		inviteButton.transform.localPosition = new Vector3(0,0,0);
		inviteButton.GetComponent<ControlButtonManager>().SetActionCallback(this.buttonClicked);
		StartCoroutine("showInviteFriendPanel");
	}
	
	void Update() {
	}
	
	/// <summary>
	/// Stores levelNum for the coroutines and clears old shilds first, so redraws from
	/// waitForLevelDataArival or watchForConnection replace rows instead of stacking them.
	/// </summary>
	public void ShowLevelLeaderboard(int levelNum) {
		this.levelNum = levelNum;
		cleanUpPanel ();
		
		if (CommunicationManager.IsStandAlone()) {
			showStandAloneVersion();
		} else {

			showFriendsLeaderboard ();
		}
	}
	
	private void buttonClicked(string type) {
		Session.NetworkService.InviteFriends();
	}
	
	private void showStandAloneVersion() {
		if (fbConnect != null) {
			fbConnect.SetActive(true);
		}
		LevelResult lResult =  StorageManager.GetInstance().GetLevelResult(levelNum);
		addShild(Session.uid, Session.first_name, 1, lResult.score);
	}
	
	private void showFriendsLeaderboard() {
		App.log ("------------- check for key "+levelNum);
		if (Session.levelResultsData.ContainsKey(levelNum)) {
			
			App.log ("------------- key exists ");
			List<LBEntry> levelResult = Session.levelResultsData[levelNum];
			App.log ("level result count "+levelResult.Count);
			LevelResult lResult =  StorageManager.GetInstance().GetLevelResult(levelNum);
			
			// The player is inserted before the first entry whose score is lower or equal, so the
			// player wins ties. Example: friend scores 90, 70, 50 and player 60 give 90 at place
			// 1, 70 at place 2, player at place 3 and 50 at place 4.
			List<LBEntry> list = levelResult.OrderByDescending(o=>o.score).ToList();
			bool userAdded = false;
			
			int place = 0;
			int c = 0;
			int pointerShift = 0;
			
			foreach (LBEntry entry in list) {
				place ++;
				if (lResult.score >= entry.score && !userAdded) {
					addShild(Session.uid, Session.first_name, place, lResult.score);
					userAdded = true;
					place ++;
					pointerShift = 0;
					App.log (entry.name);
				} 
				// pointerShift stays 0, so at most four friend shilds are added, though place
				// keeps counting for entries that are not shown.
				if (c <= 3 + pointerShift) {
					
					addShild(entry.uid, entry.name, place, entry.score);
					c ++;
				}
				
			}
			
			
			// The player beat nobody, and place now equals the list count, so the player goes
			// last; an empty list puts the player at place 1.
			if (!userAdded) {
				addShild(Session.uid, Session.first_name, place+1, lResult.score);
			}
			
			
			addInviteShilds();
			
		} else {
			
			StartCoroutine("waitForLevelDataArival");
			
		}
		StartCoroutine("watchForShildsPlacement");
	}
	
	
	private IEnumerator showInviteFriendPanel() {
		yield return new WaitForSeconds(1.5f);
		
		// Runs only below the level threshold and when at least one friend is invitable. The
		// subpanel drops 0.5 in y, then moves 0.5 in z after 0.4s, then pulses its scale twice
		// after 0.45s.
		if ((GLOBALS.levelForHideInviteOnLeaderboard > levelNum) && (countUninvate()>0)) {
			
			Vector3 pos = inviteSubpanelPlace.localPosition;
			
			HOTween.To(inviteSubpanelPlace,0.4f,"localPosition",new Vector3(pos.x,pos.y-0.5f,pos.z), false, EaseType.EaseOutBounce,0f);
			HOTween.To(inviteSubpanelPlace,0.2f,"localPosition",new Vector3(pos.x,pos.y-0.5f,pos.z-0.5f), false, EaseType.EaseOutBounce,0.4f);
			

			HOTween.To(inviteSubpanelPlace,0.1f,
			new TweenParms().Prop("localScale", new Vector3(1.1f,1.1f,1f)).Loops(2,LoopType.Yoyo).Delay(0.45f));
			
		}
		
	}
	
	
	/// <summary>
	/// Counts friends who are not already players and whom StorageManager allows to invite.
	/// </summary>
	private int countUninvate() {
		
		int c = 0;
		
		foreach (FriendsData data in Session.AllFriendsData) {
			if(data.isPlayer) {
			}else {
				if (StorageManager.GetInstance().IsAllowToInvite(data.uid)) {
					c = c + 1;
				}
			}
		}
		
		return c;
		
	}
	
	
	private void addInviteShilds() {
		// Invite shilds only fill rows up to five shilds in total; the count is checked again
		// after each add.
		if (shilds.Count > 4) {
			return;
		}
		
		if (Session.AllFriendsData.Count == 0) {
			return;
		}
		
		
		// With more than ten invitable friends the random range widens, so each friend is less
		// likely to be picked.
		int rndRange = countUninvate()>10?3:2;
		
		foreach (FriendsData data in Session.AllFriendsData) {
			if(data.isPlayer) {
				continue;
			}
			
			if (StorageManager.GetInstance().IsAllowToInvite(data.uid)) {
				
				if (gameUtils.RandomIntInRange(1,rndRange) == 1) {
					addShild(data.uid, data.first_name, 0, 0);
				}
			}
			if (shilds.Count > 4) {
				break;
			}
		}
	}
	
	
	private void addShild(string uid, string name, int place, int score) {
		GameObject shild= (GameObject)Instantiate(shildPrefab);
		
		shild.transform.parent = gameObject.transform;
		// Shild i sits i*0.775 below the anchor, e.g. index 4 lands at 3.1 + 0.1 = 3.2 below it.
		float posY = shildAnchor.position.y - shilds.Count * shildStep;
		if (shilds.Count == 4) {
			posY-= fifthShildMargin;
		}
		shild.transform.position = new Vector3(shildAnchor.position.x, posY,shildAnchor.position.z);		
		
		
		LeaderboardShildManager mngr = shild.GetComponent<LeaderboardShildManager>();
		
		mngr.SetUid(uid);
		
		// Place 0 marks an invite shild, so no place or score is set.
		if (place != 0) {
			mngr.SetPlace(place);
			mngr.SetScore(score);
		} else {
			mngr.SetInviteMode();
		}		
		
		
		mngr.SetName(name);
		
		shilds.Add(shild);
		
	}
	
	private IEnumerator watchForShildsPlacement() {
		
		while (true) {
			Vector3 anchor = shildAnchor.localPosition;
			float shift = 0;
			foreach(GameObject shild in shilds) {
				// Repeats the layout from addShild in local coordinates; IndexOf finds index 4 to
				// apply the extra margin.
				shild.transform.localPosition = new Vector3(anchor.x, anchor.y - shift - (shilds.IndexOf(shild) == 4 ? fifthShildMargin : 0), anchor.z);
				shift+= shildStep;
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	private void cleanUpPanel() {
		if (fbConnect != null) {
			fbConnect.SetActive(false);
		}
		
		foreach (GameObject shild in shilds) {
			Destroy(shild);
		}
		
		shilds = new List<GameObject>();
	}

	private IEnumerator waitForLevelDataArival() {
		
		// Waits frame by frame for friends data before requesting results, then polls every 0.1s
		// until this level's entry appears.
		while(!Session.NetworkService.IsFriendsDataReady()) {
			yield return null;
		}

		Session.communicationManager.SendRequestForLevelResult(levelNum);

		while(!Session.levelResultsData.ContainsKey(levelNum)) {
			yield return new WaitForSeconds(0.1f);
		}
		
		ShowLevelLeaderboard(levelNum);
	}
	
	private IEnumerator watchForConnection() {
		// Acts only if the game starts standalone, redrawing once when a connection appears.
		if (CommunicationManager.IsStandAlone()) {
			
			while(CommunicationManager.IsStandAlone()) {
				yield return new WaitForSeconds(1f);
			}
			ShowLevelLeaderboard(this.levelNum);
		}
		yield return null;
	}
}
