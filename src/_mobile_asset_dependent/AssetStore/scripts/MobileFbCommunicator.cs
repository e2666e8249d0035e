/*
 * Shows Facebook-related panels on the map. Start either waits for an existing login, showing the
 * login button after a few polls, or logs in automatically after two seconds when a uid is stored
 * and GLOBALS.existingFBUserAutoLogin is set. The button's clicked also starts login. Both paths
 * end by showing the request and invite panels.
 */
using UnityEngine;
using System.Collections;

public class MobileFbCommunicator : MonoBehaviour 
{
	public GameObject requestPanel;
	public GameObject invitePanel;
	public GameObject fbButtonPanel;
	public GameObject communicatorPanel;

	bool isLoggingIn;

	void Awake()
	{
		turnOffAll();
		isLoggingIn = false;
	}


	void turnOffAll()
	{
		requestPanel.SetActive(false);
		invitePanel.SetActive(false);
		fbButtonPanel.SetActive(false);
		communicatorPanel.SetActive(false);
	}

	void Start()
	{
		if(StorageManager.GetInstance().GetStoredUid() == "0" || !GLOBALS.existingFBUserAutoLogin)
		{
			StartCoroutine("alreadyLoggedChecker");
		}
		else 
		{
			StartCoroutine("loginAfterDelay");
		}

	}

	IEnumerator loginAfterDelay()
	{
		turnOffAll();
		yield return new WaitForSeconds(2f);
		if(Session.NetworkService.GetNetworkName() == "Facebook")
		{
			StartCoroutine("login");
		}
	}

	public void clicked(string type = "")
	{
		StartCoroutine("login");
	}

	IEnumerator alreadyLoggedChecker()
	{
		int delay = 3;
        // When the network isn't Facebook the loop is skipped and the social panels appear at
        // once.
        while(Session.NetworkService.GetNetworkName() == "Facebook" && !Session.NetworkService.IsUserLoggedIn())
        {
            yield return new WaitForSeconds(0.75f);
			// delay-- compares before decrementing, so the button appears from the fifth poll,
			// about 3.75 seconds in, and stays hidden while login runs.
			if(delay-- < 0 && !isLoggingIn)
			{
				fbButtonPanel.SetActive(true);
			}
        }
		fbButtonPanel.SetActive(false);
		showSocialPanels();
	}

	IEnumerator login()
	{
		isLoggingIn = true;
		turnOffAll();
		communicatorPanel.SetActive(true);
        while (!CommunicationManager.IsConnected())
        {
            yield return new WaitForSeconds(0.1f);
        }
        bool fbLogedIn = false;
        while (!fbLogedIn)
        {
            Messenger.Broadcast("fbLoginClicked");

            // Rebroadcasts the login request after every 15 one-second checks until logged in,
            // with no overall limit.
            for (int waitTime = 15; waitTime > 0; waitTime--)
            {
                if (Session.NetworkService.IsUserLoggedIn())
                {
                    fbLogedIn = true;
                    break;
                }
                else
                {
                    yield return new WaitForSeconds(1f);
                }
            }
        }

		isLoggingIn = false;
		showSocialPanels();
		// Stores the session uid only while the stored uid is still "0".
		if(Session.uid != string.Empty && StorageManager.GetInstance().GetStoredUid() == "0")
		{
			StorageManager.GetInstance().SetStoredUid(Session.uid);
		}
	}

	void showSocialPanels()
	{
		turnOffAll();
		requestPanel.SetActive(true);
		invitePanel.SetActive(true);
	}
}
