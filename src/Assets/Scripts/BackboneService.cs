using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Posts action packs to the game's server (GLOBALS.backboneURL): form field "pack" =
// {"uid":Session.uid,"actions":[{"actionId":..,"data":..}]}; the reply (a JSON object keyed by actionId)
// is handed to the callback on the game's loop, or "" when the server could not be reached.
public class BackboneService
{
    BackboneRunner runner;

    public void Send(PostPackData post, Action<string> callback)
    {
        SendBatch(new List<PostPackData>() { post }, callback);
    }

    public void SendBatch(List<PostPackData> batch, Action<string> callback)
    {
        List<object> actions = new List<object>();
        foreach (PostPackData post in batch)
        {
            Dictionary<string, object> action = new Dictionary<string, object>();
            action.Add("actionId", post.actionId);
            action.Add("data", post.data);
            actions.Add(action);
        }

        Dictionary<string, object> pack = new Dictionary<string, object>();
        pack.Add("uid", Session.uid);
        pack.Add("actions", actions);

        WWWForm form = new WWWForm();
        form.AddField("pack", MiniJSON.Json.Serialize(pack));

        // Made on the first send and kept across scene loads, so a post in flight survives a scene
        // change.
        if (runner == null)
        {
            GameObject go = new GameObject("BackboneService");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<BackboneRunner>();
        }
        // Each batch runs its own coroutine, so replies can arrive in any order.
        runner.StartCoroutine(post(form, callback));
    }

    IEnumerator post(WWWForm form, Action<string> callback)
    {
        // The request is disposed once the callback returns.
        using (WWW www = new WWW(GLOBALS.backboneURL, form))
        {
            yield return www;

            if (www.error != null)
            {
                App.log("Backbone request failed: " + www.error);
                // Failure is reported as an empty string, never null.
                callback(string.Empty);
            }
            else
            {
                callback(www.text);
            }
        }
    }
}

public class BackboneRunner : MonoBehaviour
{
}
