/*
 * Shows a photo plate with a horizontal or vertical frame chosen by a direction word, and swaps
 * the plate's sprite at a fixed scale.
 */
using UnityEngine;

public class PhotoMarker : MonoBehaviour {
	public GameObject plate;
	public GameObject hframe;
	public GameObject vframe;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Both frames are hidden first, so at most one ends up on. Top and left also turn the plate
	/// 180 degrees about z, while bottom and right leave its rotation as it was; an unknown word
	/// shows the plate with no frame.
	/// </summary>
	public void Show(string markerPos) {
		plate.SetActive(true);
		hframe.SetActive(false);
		vframe.SetActive(false);
		if (markerPos == "top") {
			vframe.SetActive(true);
			plate.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.forward);
		} else if (markerPos == "bottom") {
			vframe.SetActive(true);
		} 
		
		if (markerPos == "left") {
			hframe.SetActive(true);
			plate.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.forward);
		} 
		if (markerPos == "right") {
			hframe.SetActive(true);
		}
	}

	public void SetPhotoSprite(Sprite sprite) {
		float mwidth = plate.GetComponent<SpriteRenderer>().sprite.rect.width;
		mwidth = 44;
		// With a width of 44 this gives (44 - 8) / 120 = 0.3 for both x and y.
		float nwidth = (mwidth - 8f) / 120f;
		plate.transform.localScale = new Vector3(nwidth, nwidth, 1f);
		plate.GetComponent<SpriteRenderer>().sprite = sprite;
	}
}
