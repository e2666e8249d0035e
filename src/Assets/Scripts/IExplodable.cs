/*
 * Contract for objects that explode, react to explosions and test contact.
 */
using UnityEngine;

public interface IExplodable
{
	void ProcessExplode(bool ForceToExplode);
	bool isExplodeSensible();
	bool isInContectWith(GameObject go);
}
