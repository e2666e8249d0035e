/*
 * Holds one dialog's settings: name, allowed scenes, priority, listed messages and per-action step
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class DialogConfData {
    public string name;
    public List<string> onScene;
    public int priority;
    public List<string> messages;
    public Dictionary<string,List<string>> actions;
    public GameObject gameObject;
}
