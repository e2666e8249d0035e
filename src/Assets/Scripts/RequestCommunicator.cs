/*
 * Polls the network for incoming friend requests and shows a counter badge. checkRequests waits
 * for friends data, reads requests, then idles for the request interval unless a
 * ForceRequestReading message cuts the wait short. readRequestResult merges Session.requestsData
 * into RequestManager and skips repeats. updateCounter shows either a bell with the request count
 * or a heart with "1", and recomputes the life-sending mode after each one-second wait. A click
 * broadcasts a message chosen by that mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RequestCommunicator : MonoBehaviour {
	public GameObject bell;
	public GameObject heart;
	public GameObject alert_buttonPrefab;
	public TMPro.TextMeshPro alertCount;
	
	private GameObject alert_button;

	/// <summary>
	/// True from the start of a read until its result callback finishes.
	/// </summary>
	public static bool IsRequestReadingInProgress = false;
	public static bool IsForceRequest = false;

	bool isSendingLifeMode = false;

	void OnEnable() {
		Messenger.AddListener("ForceRequestReading", onForceRequestReading);
	}

	void OnDisable() {
		Messenger.RemoveListener("ForceRequestReading", onForceRequestReading);
	}

	void onForceRequestReading() {
		IsForceRequest = true;
	}

	void Start () {
		StartCoroutine("checkRequests");
		StartCoroutine("updateCounter");
	}

	void OnMouseUpAsButton() {
		if (isSendingLifeMode) {
			Messenger.Broadcast("DailySendingLives");
		} else {
			Messenger.Broadcast("ShowRequests");
		}
	}

	IEnumerator checkRequests() {
		while(true) {
			while (Session.NetworkService.IsAllFriendsDataReady() == false) {
				yield return null;
			}
			readRequests();
			// Clears any force request raised while reading, so it does not end the next wait at
			// once.
			IsForceRequest = false;

			// Ticks of 0.1 seconds, so the wait lasts requestInterval seconds, e.g. 30 gives 300
			// ticks.
			float waitTime = GLOBALS.requestInterval * 10;
			while(waitTime-- > 0) {
				yield return new WaitForSeconds(0.1f);
				if (IsForceRequest) {
					// With 0, the next post-decrement check fails and the loop ends, starting a
					// new read after at most one more tick.
					waitTime = 0;
				}
			}
		}
	}

	private void readRequests() {
		IsRequestReadingInProgress = true;
		Session.NetworkService.readRequests(readRequestResult);
	}

	private void readRequestResult() {
		foreach(RequestItem item in Session.requestsData) {
			RequestItem existSameId = RequestManager.GetAllRequests().Find(x => x.reqid == item.reqid);
			if (existSameId != null) {
				continue;
			}
			// Keeps at most one request per user and type among those merged here.
			RequestItem existSameTypeFromSameUser = RequestManager.GetAllRequests().Find(x => x.uid == item.uid && x.type == item.type); 
			if (existSameTypeFromSameUser != null) {
				continue;
			}

			App.log("reqid=" + item.reqid + " uid=" + item.uid + " name=" + item.name + " type=" + item.type);
			RequestManager.AddRequest(item.reqid, item.uid, item.name, item.type);
		}
		
		App.log("finished reading requests");
		IsRequestReadingInProgress = false;
	}

	IEnumerator updateCounter() {
		while(true) {
			if (isSendingLifeMode) {
				bell.SetActive(false);
				heart.SetActive(true);
				alertCount.text = "1";
			} else {
				bell.SetActive(true);
				heart.SetActive(false);
				List<RequestItem> ritems = RequestManager.GetAllRequests();
				alertCount.text = ritems.Count.ToString();
			}

			yield return new WaitForSeconds(1f);

			// Sending mode needs ready friends data and a connection; the first display always
			// uses the initial false.
			if (Session.NetworkService.IsAllFriendsDataReady() && CommunicationManager.IsConnected()) {
				isSendingLifeMode = isGoodTimeToSendingLives();
			} else {
				isSendingLifeMode = false;
			}
		}
	}

	private bool isGoodTimeToSendingLives() {
		StorageManager sm = StorageManager.GetInstance();
		// Players below level 10 never get sending mode.
		if (sm.GetUnlockedLevel() < 10) {
			return false;
		}
		System.DateTime ld = sm.GetSendingLiveDate();
		// A stored limit of 0 is treated as 15.
		int sendingHeartToLimit = sm.GetSendingHeartToNewLimit() == 0 ? 15 : sm.GetSendingHeartToNewLimit();
		// Integer division scales the wait: a limit of 15 or more gives 1, 10 gives 2, 5 gives 3,
		// 12 gives 1.
		int sendingTimes = sendingHeartToLimit >= 15 ? 1 : (20 - sendingHeartToLimit) / 5;
		// MinValue means no send was recorded; otherwise interval times sendingTimes seconds must
		// have passed.
		return (ld == System.DateTime.MinValue || ld.AddSeconds(GLOBALS.sendingLiveInterval * sendingTimes) < System.DateTime.Now);
	}

	private void addFakeRequests() {
		App.log("TIME to Add Fake Requests");
		int i = 0;
		if (RequestManager.GetAllRequests().Count == 0) {
			App.log("Friens in the list: " + Session.AllFriendsData.Count);
			foreach (FriendsData frient in Session.AllFriendsData) {
				i++;
				string type;
				// Order matters: 10 is asked_for_live, 6 asked_for_pass, 9 sent_live, 7 sent_pass.
				if (i % 5 == 0) {
					type = "asked_for_live";
				} else if (i % 2 == 0) {
					type = "asked_for_pass";
				} else if (i % 3 == 0) {
					type = "sent_live";
				} else {
					type = "sent_pass";
				}

				RequestManager.AddRequest(i.ToString(), frient.uid, frient.first_name, type);

				// A friend counted at a multiple of 4 gets a second request with the next id, e.g.
				// 4 adds id 5 as sent_live, shifting later numbering.
				if (i % 4 == 0) {
					i++;
					type = (i % 2 == 0) ? "asked_for_live" : "sent_live";
					RequestManager.AddRequest(i.ToString(), frient.uid, frient.first_name, type);
				}
			}
			App.log("Added: " + RequestManager.GetAllRequests().Count);
		}
	}
   
}
