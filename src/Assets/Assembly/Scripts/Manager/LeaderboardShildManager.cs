/*
 * Drives one leaderboard row. Callers fill its labels and uid, and the uid picks an avatar and
 * wires three instantiated buttons to one shared press handler. A coroutine polls every 0.3
 * seconds, hides all three buttons, then shows at most one depending on the uid, invite mode and
 * stored send times. Presses forward the row's uid to the session's communication manager. Profile
 * pictures come from a session cache, which is requested once and then waited on frame by frame.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TMPro;


public class LeaderboardShildManager : MonoBehaviour {
	
	public TextMeshPro NameLabel;
	public TextMeshPro ScoreLabel;
	public TextMeshPro PlaceLabel;

	public GameObject defaultPicture;
	public GameObject stubPicture;
	public GameObject inviteYellow;
	
	public GameObject buttonPoint;
	
	public GameObject uncheckedSendButtonPrefab;
	public GameObject uncheckedInviteButtonPrefab;
	public GameObject checkedSendButtonPrefab;
	
	/// <summary>
	/// Copies of the prefabs, parented to this row at buttonPoint in Awake, so SetUid and the
	/// updater can use them.
	/// </summary>
	GameObject uncheckedSendButton;
	GameObject uncheckedInviteButton;
	GameObject checkedSendButton;
	
	bool isInvite = false;
	
	/// <summary>
	/// "0" marks a row with no user, which shows the default picture and no button.
	/// </summary>
	string uid = "0";

	void Awake() {
		
		checkedSendButton = (GameObject)Instantiate (checkedSendButtonPrefab);
		checkedSendButton.transform.parent= gameObject.transform;
		checkedSendButton.transform.position = buttonPoint.transform.position;
		
		uncheckedSendButton = (GameObject)Instantiate (uncheckedSendButtonPrefab);
		uncheckedSendButton.transform.parent= gameObject.transform;
		uncheckedSendButton.transform.position = buttonPoint.transform.position;

		uncheckedInviteButton = (GameObject)Instantiate (uncheckedInviteButtonPrefab);
		uncheckedInviteButton.transform.parent= gameObject.transform;
		uncheckedInviteButton.transform.position = buttonPoint.transform.position;
		
		inviteYellow.SetActive(false);
	}
	
	
	void Start() {
		StartCoroutine("sendHeartButtonUpdater");
	}
	
	void Update() {
		// Only the x axis is checked; any growth past 1 resets all three axes to 1.
		if (transform.localScale.x > 1f) {
			transform.localScale = new Vector3(1f,1f,1f);
		}
	}
	
	public void SetInviteMode() {
		PlaceLabel.text = "=";
		inviteYellow.SetActive(true);
		ScoreLabel.text = String.Empty;
		isInvite = true;
	}
	
	public void SetName(string name) {
		NameLabel.text = name;
	}
	
	public void SetScore(int score) {
		ScoreLabel.text = score.ToString();
	}
	
	public void SetPlace(int place) {
		PlaceLabel.text = place.ToString();
	}
	
	public void SetUid(string uid) {
		this.uid = uid;
		setPicture(uid);
		// These lookups need the buttons from Awake, so SetUid must come after it.
		checkedSendButton.GetComponent<ControlButtonManager>().SetActionCallback(this.buttonPressed);
		uncheckedSendButton.GetComponent<ControlButtonManager>().SetActionCallback(this.buttonPressed);
		uncheckedInviteButton.GetComponent<ControlButtonManager>().SetActionCallback(this.buttonPressed);
	}
	
	
	private void buttonPressed(string type) {
		
		// Presses from the checked button match neither type and do nothing.
		if (type == "unchecked_send_heart_button") {
			Session.communicationManager.SendHeartTo(this.uid);
		} else {
			if (type == "unchecked_send_invite_button") {
				Session.communicationManager.SendInviteTo(this.uid);
			}
		}
		
	}
	
	
	private void setPicture(string uid) {
		
		// A uid of "0", or one starting with "k", keeps the default picture and fetches nothing.
		if (uid == "0" || uid.Substring(0,1) == "k") {
			defaultPicture.SetActive(true);
			stubPicture.SetActive(false);
			return;
		} else {
			defaultPicture.SetActive(false);
			stubPicture.SetActive(true);
			
			StartCoroutine(GetFBProfilePicture(uid));
		}		
	}
	
	
	private IEnumerator sendHeartButtonUpdater() {
		while (true) {
			checkedSendButton.SetActive(false);
			uncheckedSendButton.SetActive(false);
			uncheckedInviteButton.SetActive(false);

			// Hides every button on an empty row and on the player's own row.
			if ((this.uid != "0")&&(this.uid != Session.uid)) {
				if (isInvite) {
					if (StorageManager.GetInstance().IsAllowToInvite(this.uid)) {
						uncheckedInviteButton.SetActive(true);
					} else {
						checkedSendButton.SetActive(true);
					}
				} else {
					if (isAllowToSendHeart(this.uid)) {
						uncheckedSendButton.SetActive(true);
					} else {
						checkedSendButton.SetActive(true);
					}
				}
			}
			yield return new WaitForSeconds(0.3f);
		}
	}

	
	private bool isAllowToSendHeart(string uid) {
		// If the interval is 3600 and the last send was at 10:00 UTC, sending is allowed again
		// after 11:00.
		return StorageManager.GetInstance().GetHeartSendDateForUid(uid).AddSeconds(GLOBALS.sendHeartInterval) < DateTime.UtcNow;
	}
	
	
	
	private IEnumerator GetFBProfilePicture(string uid) {
		
		float spriteSize = stubPicture.GetComponent<SpriteRenderer>().sprite.rect.width;
		// For example, a sprite 128 pixels wide gives (128 - 8) / 120 = 1.
		float scale = (spriteSize-8f)/ 120f;
		
		if (!Session.profilePic.ContainsKey(uid)) {
			
			Session.communicationManager.updateProfilePic(uid);
			
		}
		
		// Waits one frame at a time with no timeout until the cache holds this uid.
		while (!Session.profilePic.ContainsKey(uid)) { yield return null; }			
			
		Sprite sprite = Session.profilePic[uid];
		
		stubPicture.transform.localScale = new Vector3(scale, scale, 1);
		stubPicture.GetComponent<SpriteRenderer>().sprite = sprite;
	}
	
}
