/*
 * Lists incoming friend requests in a scrolled selector and applies the selected ones when
 * "accept" is pressed. Activate starts prepareContent, which waits for the connection and for a
 * forced request read to finish before filling the REQpanel. Accepting runs in two stages:
 * processAcceptList handles received lives and passes, and sendPasses then answers pass requests
 * and closes the dialog. When friends asked for lives, sendPasses is handed to the network call as
 * its callback instead of being run at once.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class DialogRequests : ScrolledSelector {

	public TextMeshPro noRequestMessages;
	
	protected override void Awake() {
        // Adds "ShowRequests" to the inherited config's messages before base.Awake runs, so a
        // "ShowRequests" broadcast matches this dialog.
        dconf.messages.Add ("ShowRequests");
		base.Awake();
	}

	public override void Activate(Action<string> callback) {
		base.Activate(callback);
        StartCoroutine ("prepareContent");
	}

	IEnumerator prepareContent() {

        yield return StartCoroutine ("prepareConnection");

        Messenger.Broadcast("ForceRequestReading");

        noRequestMessages.text = string.Empty;

        // Polled once per frame. Reading the list below any earlier would miss requests that are
        // still being fetched.
        while (RequestCommunicator.IsRequestReadingInProgress) {
            yield return null;
        }

        List<RequestItem> items = RequestManager.GetAllRequests ();

        if (items.Count == 0) {
            noRequestMessages.text = App.text("noRequestMessages");
        }

        bool isAllSelected = shildPanel.isSelectedAll ();
        int n = 0;

		StartCoroutine ("checkSendButton");
		StartCoroutine ("checkAllButton");

		foreach (RequestItem item in items) {
			
            App.log ("reqid=" + item.reqid + " uid=" + item.uid + " name=" + item.name + " type=" + item.type);

			// The first four items are added at once. After that, a frame is yielded before the
			// 5th, 10th and 15th item and so on, which spreads panel building over several frames.
			if (n++ > 3) {
                n = 0;
				yield return null;
			}

			((REQpanel)shildPanel).AddShild(item, isAllSelected);
		}
    }

	public override void ButtonClicked(string type) {
		if (type == "accept") {
			App.log ("accept button is clicked");
			processAcceptList();
		} else {
			base.ButtonClicked(type);
		}
	}

    private void processAcceptList() {

        List<REQshild> selected = ((REQpanel)shildPanel).GetSelectedItems ();

        App.log("COUnted = " + selected.Count);

        List<RequestItem> askedForLiveReqs = new List<RequestItem>();

        foreach (REQshild shild in selected) {
            if (shild.item.type == "sent_live") {
                FinanceManager.IncreaseLivesNum();
                RequestManager.RemoveRequest(shild.item.reqid);    
            } else if (shild.item.type == "sent_pass") {
                // A pass helper is added only while a pass is active and fewer than three helpers
                // are stored. The request is removed either way.
                if (FinanceManager.IsPassActive() && StorageManager.GetInstance().GetPassHelpers().Count < 3) {
                    StorageManager.GetInstance().AddPassHelper(shild.item.uid);    
                }

                RequestManager.RemoveRequest(shild.item.reqid);
            } else if (shild.item.type == "asked_for_live") {

                askedForLiveReqs.Add(shild.item);
                RequestManager.RemoveRequest(shild.item.reqid);
            }
        }
        if (askedForLiveReqs.Count > 0) {
            // sendPasses is passed as the callback here, so pass requests are handled through the
            // network call rather than right away.
            Session.NetworkService.SendLivesToFriends(askedForLiveReqs, sendPasses);
        } else {
            sendPasses();
        }
    }

	private void sendPasses() {
		// The panel selection is read again because this method can run later, as a callback.
		List<REQshild> selected = ((REQpanel)shildPanel).GetSelectedItems ();
		
		App.log("REST COUnted = " + selected.Count);
		List<RequestItem> askedForPassReqs = new List<RequestItem>();
		
		foreach (REQshild shild in selected) {
			if (shild.item.type == "asked_for_pass") {
		
				askedForPassReqs.Add(shild.item);
				RequestManager.RemoveRequest(shild.item.reqid);
			}
		}
		
		if (askedForPassReqs.Count > 0) {
			Session.NetworkService.SendPassesToFriends(askedForPassReqs);
		}
		// Closing goes through ButtonClicked, which passes "closeDialog" to the base handler.
		ButtonClicked("closeDialog");
    }
}
