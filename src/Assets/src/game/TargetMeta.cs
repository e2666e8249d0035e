/*
 * Tags a prefab with the type and kind strings that findPrefabByTargetMeta matches.
 */
using UnityEngine;

public class TargetMeta : MonoBehaviour {
    public string type;
    public string kind;
}
