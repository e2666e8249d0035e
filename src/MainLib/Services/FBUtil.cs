/*
 * Builds profile-picture addresses and turns Graph JSON, parsed by MiniJSON into dictionaries and
 * lists, into strings, string maps and friend lists. Each method works only on its own input.
 */
using System;
using System.Collections.Generic;

using MiniJSON;

public class FBUtil
{
    public static string GetPictureURL(string facebookID, int width, int height, string type = null)
    {
        // For example, id 42 at 50x50 with type "square" appends
        // "42/picture?width=50&height=50&type=square" to the configured prefix; a null type adds
        // no type parameter.
        string url = GLOBALS.fbPictureURL + facebookID + "/picture?width=" + width + "&height=" + height;
        if (type != null)
        {
            url += "&type=" + type;
        }
        return url;
    }

    // {"id":..,"first_name":..} -> its string fields
    public static Dictionary<string, string> DeserializeJSONProfile(string response)
    {
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        Dictionary<string, string> profile = new Dictionary<string, string>();
        // Keeps only string values; numbers, booleans, nested objects and nulls are dropped.
        foreach (KeyValuePair<string, object> kvp in responseObject)
        {
            if (kvp.Value is string)
            {
                profile[kvp.Key] = (string)kvp.Value;
            }
        }
        return profile;
    }

    // {"data":{"url":..}} -> url
    public static string DeserializePictureURLObject(object pictureObj)
    {
        // The casts are unchecked, so a missing "data" key or a non-object value throws; only a
        // missing "url" gives null.
        var picture = (Dictionary<string, object>)(((Dictionary<string, object>)pictureObj)["data"]);
        object url;
        if (picture.TryGetValue("url", out url))
        {
            return (string)url;
        }
        return null;
    }

    // {"friends":{"data":[..]},"invitable_friends":{"data":[..]}} -> the friends, then the invitable ones
    public static List<object> DeserializeJSONAllFriends(string response)
    {
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        List<object> friends = new List<object>();
        object section;
        // Friends come first, then invitable friends. A missing section is skipped, but a present
        // one must hold a "data" list.
        if (responseObject.TryGetValue("friends", out section))
        {
            friends.AddRange((List<object>)((Dictionary<string, object>)section)["data"]);
        }
        if (responseObject.TryGetValue("invitable_friends", out section))
        {
            friends.AddRange((List<object>)((Dictionary<string, object>)section)["data"]);
        }
        return friends;
    }
}
