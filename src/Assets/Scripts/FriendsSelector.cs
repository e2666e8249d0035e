/*
 * Fills the selector after activation. Once prepareConnection finishes, each entry in
 * Session.AllFriendsData goes to AddShild, then the send and all-button checks start.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendsSelector : ScrolledSelector {

	public override void Activate(Action<string> callback) {
		base.Activate(callback);
		StartCoroutine("prepareContent");
	}
	
	IEnumerator prepareContent() {
		
		yield return StartCoroutine("prepareConnection");
		
		foreach (FriendsData fd in Session.AllFriendsData) {
			
			// Adds one friend per frame, so a long list is spread across frames.
			yield return null;
			
			// Each new entry takes the panel's current select-all state.
			bool isAllSelected = shildPanel.isSelectedAll();
			((FSpanel)shildPanel).AddShild(fd.uid, fd.first_name, isAllSelected);
		}
		
		StartCoroutine("checkSendButton");
		StartCoroutine("checkAllButton");
		
	}
	
}
