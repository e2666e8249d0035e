/*
 * A clickable ticket; clicks broadcast NextEpisodePass unless ShadowManager is active.
 */
using UnityEngine;

public class TicketManager : MonoBehaviour {

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	void OnMouseUpAsButton() {
		if (!ShadowManager.IsActive) {
			Messenger.Broadcast("NextEpisodePass");
		}
	}
}
