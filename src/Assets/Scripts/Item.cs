/*
 * Unity component carrying type and kind tags and a kinematic flag.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
	public string type;
	public string kind;
	public bool isKinematic;
	
	public virtual void Start()
	{
		
	}

	void Update ()
	{
		
	}
}
