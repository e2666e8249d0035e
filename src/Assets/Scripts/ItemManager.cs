/*
 * Creates items from prefabs chosen by kind and tracks them in an active list. When gravity is
 * frozen or unfrozen, it toggles physics on the children of the object tagged itemZone.
 * GetInstance expects this component to sit on that itemZone object, and itemZone is static and
 * shared.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
	public GameObject[] itemPrefabs;
	public string[] itemKinds;
	
	private List<GameObject> activeItems = new List<GameObject>();
	
	private static GameObject itemZone;

	void OnEnable() {
		Messenger.AddListener("FreezeGravity", onFreezeGravity);
		Messenger.AddListener("UnfreezeGravity", onUnfreezeGravity);
	}
	
	void OnDisable() {
		Messenger.RemoveListener("FreezeGravity", onFreezeGravity);
		Messenger.RemoveListener("UnfreezeGravity", onUnfreezeGravity);
	}

	void Start()
	{
		itemZone = GameObject.FindGameObjectWithTag("itemZone");
	}
	
	void Update()
	{
	}
	
	/// <summary>
	/// Freezing makes every child kinematic. Unfreezing restores each child's own Item.isKinematic,
	/// so every child needs an Item component.
	/// </summary>
	void onFreezeGravity() {
		foreach(Transform t in itemZone.transform) {
			t.gameObject.rigidbody2D.isKinematic = true;
		}
	}
	
	void onUnfreezeGravity() {
		foreach(Transform t in itemZone.transform) {
			Item ite = (Item)t.gameObject.GetComponent(typeof(Item));
			t.gameObject.rigidbody2D.isKinematic = ite.isKinematic;
		}
	}
	
	/// <summary>
	/// Collects children whose IExplodable is explosion-sensitive and in contact with go. Children
	/// without IExplodable are skipped.
	/// </summary>
	public GameObject[] GetExplodableItemsInContactWith(GameObject go) {
		List<GameObject> items = new List<GameObject>();
		
		foreach(Transform t in itemZone.transform) {
			
			IExplodable explodable = (IExplodable)t.gameObject.GetComponent(typeof(IExplodable));
			if (explodable == null)
				continue;
			
			if(explodable.isExplodeSensible() && explodable.isInContectWith(go))
				items.Add(t.gameObject);
		}
		return items.ToArray();
	}
	
	/// <summary>
	/// Entries destroyed elsewhere compare equal to null in Unity and are skipped. An empty type or
	/// kind matches any.
	/// </summary>
	public List<GameObject> GetItemsWithMeta(string type = "", string kind = "") {
		List<GameObject> items = new List<GameObject>();
		
		foreach(GameObject go in activeItems) {
			
			if (go == null) continue;
			
			Item ite = (Item)go.GetComponent(typeof(Item));
			
			if (ite == null) continue;
			
			if (type == string.Empty || ite.type == type) {
				if (kind == string.Empty || ite.kind == kind) {
					items.Add(go);
				}
			}
		}
		return items;
	}
	
	public static ItemManager GetInstance() {
		if (itemZone == null) {
			itemZone = GameObject.FindGameObjectWithTag("itemZone");
		}
		return itemZone.GetComponent<ItemManager>();
	}
	
	/// <summary>
	/// itemKinds and itemPrefabs are paired by index. An unknown kind is logged and returns null.
	/// </summary>
	public GameObject CreateItem(string kind) {
		GameObject item;
		int itemIndex = System.Array.IndexOf(itemKinds, kind);
		if (itemIndex != -1) {
			item = (GameObject)Instantiate(itemPrefabs[itemIndex]);
			item.transform.parent = gameObject.transform;
			activeItems.Add(item);
			return item;
		} else {
			App.log("Item with Kind "+kind+" does not exist");
		}
		return null;
	}
	
	public void RemoveItem(GameObject go) {
		activeItems.Remove(go);
		Destroy(go);
	}
	
	public void AddToActiveItems(GameObject go) {
		activeItems.Add(go);
	}
	
	public void RemoveFromActiveItems(GameObject go) {
		activeItems.Remove(go);
	}
	
	/// <summary>
	/// Destroy takes effect after the current frame, so the list is cleared here rather than
	/// waiting for the objects to disappear.
	/// </summary>
	public void RemoveAllActiveItems() {
		foreach(GameObject item in activeItems) {
			Destroy(item);
		}
		activeItems.Clear();
	}
}
