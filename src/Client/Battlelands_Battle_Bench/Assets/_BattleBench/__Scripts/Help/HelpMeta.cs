/*
 * Inspector-set data pairing an id and title with a prefab.
 */
using UnityEngine;

public class HelpMeta : MonoBehaviour {
    public string id;
    public string title;
    public GameObject prefab;
}
