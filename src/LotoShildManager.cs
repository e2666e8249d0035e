/*
 * Every half second shows or hides the lottery panel. Below unlocked level 5 it is hidden.
 * Otherwise it shows the stored ticket count, plus one when GetLotoTime returns -1, and switches
 * between the running and stopped wheel by whether any tickets exist. A click opens the lottery
 * only from level 5 up.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class LotoShildManager : MonoBehaviour {


	public GameObject LotoPanel;
	public GameObject RunningWheeel;
	public GameObject StoppedWheel;

	public TextMeshPro numLabel;

	StorageManager sm;

	// Use this for initialization
	void Start () {

		sm = StorageManager.GetInstance ();

		StartCoroutine ("watchStatus");
	}

	IEnumerator watchStatus(){
		while (true) {
			syncPanleStatus();
			yield return new WaitForSeconds(0.5f);
		}
	}

	void syncPanleStatus(){
		if (sm.GetUnlockedLevel () < 5) {
			LotoPanel.SetActive(false);
			return;
		}

		LotoPanel.SetActive (true);
		// For example, loto time -1 and 2 stored tickets show 3 with the running wheel.
		int numTickets = sm.GetLotoTime () == -1 ? 1 : 0;
		numTickets += sm.GetLotoTicketNum ();

		numLabel.text = numTickets.ToString ();

		RunningWheeel.SetActive (numTickets > 0);
		StoppedWheel.SetActive (numTickets == 0);
	}

	void OnMouseUpAsButton(){

		sm = StorageManager.GetInstance ();
		if (sm.GetUnlockedLevel () >= 5) {
			Messenger.Broadcast("ShowLottery");
		}

	}

}
