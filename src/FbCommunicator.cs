using UnityEngine;
using System.Collections;

public class FbCommunicator : MonoBehaviour {

	public GameObject fb_buttonPrefab;
	public GameObject checkerPrefab;

	GameObject fb_button;
	GameObject checkerGO;
	
	CommunicationIndicator checker;
	bool isLoggingIn;

	void Awake(){
		
		
		if (fb_button == null) {
			fb_button =(GameObject)Instantiate (fb_buttonPrefab);
			fb_button.transform.parent = gameObject.transform;
			fb_button.transform.localPosition = new Vector3 (0, 0, 0);
			// Clicks on the button come back to clicked.
			fb_button.GetComponent<ControlButtonManager> ().SetActionCallback (clicked);
			fb_button.SetActive (false);
		}
		
		if (checker == null) {
			checkerGO = (GameObject)Instantiate (checkerPrefab);
			
			checkerGO.transform.parent = gameObject.transform;
			checkerGO.transform.localPosition = new Vector3 (0.12f, 0.12f, 0);
			
			checker = checkerGO.GetComponent<CommunicationIndicator> ();
			checker.Hide();
		}
	}

	// Use this for initialization
	void Start () {

		// Treats a stored uid of "0" as none, the same check login uses before storing
		// Session.uid.
		if (StorageManager.GetInstance().GetStoredUid() == "0" || !GLOBALS.existingFBUserAutoLogin) {
			StartCoroutine("alreadyLoggedChecker");
		}
		else {
			fb_button.SetActive(false);
			StartCoroutine("loginAfterDelay");
		}
	}

	IEnumerator loginAfterDelay(){

		yield return new WaitForSeconds(3);
		
		if (Session.NetworkService.GetNetworkName() == "Facebook")
		{
			StartCoroutine("communicationKeeper");
		}
	}


	void clicked(string type = ""){
		fb_button.SetActive (false);
		StartCoroutine ("communicationKeeper");
	}

	IEnumerator alreadyLoggedChecker() {
		int alreadyLoggedOutChecksTimeout = 3;
		while (Session.NetworkService.GetNetworkName() == "Facebook" && Session.NetworkService.IsUserLoggedIn () == false) {
			yield return new WaitForSeconds(0.75f);
			// Post-decrement compares 3, 2, 1, 0, then -1, so the button appears on the fifth
			// pass, about 3.75 s in, and never during a login.
			if(alreadyLoggedOutChecksTimeout-- < 0 && !isLoggingIn){
				fb_button.SetActive (true);
			}
		}

		// Reached once the user is logged in or the network is no longer Facebook.
		fb_button.SetActive (false);
	}



	IEnumerator communicationKeeper(){
		
		while (true) {
			if (CommunicationManager.IsStandAlone()) {
				// Waiting on login keeps a second login from starting while one is running.
				yield return StartCoroutine ("login");
			}
			
			yield return new WaitForSeconds (1);
		}
	}


	IEnumerator login() {
		
		isLoggingIn = true;
		
		checker.Show ();
		checker.SetText(App.text("comm_check_wifi"));
		
		while (CommunicationManager.IsConnected () == false) {
			yield return new WaitForSeconds (0.1f);
		}
		
		bool fbLogedIn = false;
		
		while (fbLogedIn == false) {
			
			Messenger.Broadcast("fbLoginClicked");
			
			int waitTime = 15;
			// Checks once a second for 15 seconds, then the outer loop broadcasts the request
			// again.
			while (waitTime-- > 0) {
				
				if(Session.NetworkService.IsUserLoggedIn () == true){
					fbLogedIn = true;
					break;
				}
				
				yield return new WaitForSeconds (1);
			}
		}
		
		isLoggingIn = false;
		
		checker.Hide ();
		
		
		// Only stores the uid when none is stored yet, so an existing one is kept.
		if (Session.uid != string.Empty && StorageManager.GetInstance().GetStoredUid() == "0") {
			StorageManager.GetInstance().SetStoredUid(Session.uid);
		}
	}
	
}
