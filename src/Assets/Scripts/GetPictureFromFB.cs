/*
 * Loads a profile picture for a fixed user id at 50 by 50 pixels and shows it on this object's
 * SpriteRenderer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GetPictureFromFB : MonoBehaviour
{
	void Start () {
		string lUID = "123456789";
		int width = 50;
		int height= 50;
		
		StartCoroutine(GetFBProfilePicture(lUID, width, height));
		
		
	}
	
	IEnumerator GetFBProfilePicture( string uid, int width, int height )
	{
		string url = "https://graph.facebook.com/v2.2/"+FBUtil.GetPictureURL(uid, width, height, null);
		WWW loader = new WWW(url);
		yield return loader;
		// If the download fails, the coroutine ends and the current sprite is kept. The pivot set
		// below centers the sprite.
		if (loader.error != null) yield break;
		
		Sprite lSprite = Sprite.Create(loader.texture, new Rect(0,0,loader.texture.width, loader.texture.height), new Vector2(0.5f,0.5f) );
		
		this.GetComponent<SpriteRenderer>().sprite = lSprite;
	}
	
	void Update () {}
}
