using System.Collections.Generic;
using UnityEngine;

public static class App
{
    public static void log(object message)
    {
        Debug.Log(message);
    }

    // interface text by key ("" for an unknown key)
    public static string text(string key)
    {
        string value;
        if (TEXT_DEFAULT.text.TryGetValue(key, out value))
        {
            return value;
        }
        return string.Empty;
    }

    // text with {name} replaced by value
    public static string text(string key, string name, string value)
    {
        return text(key).Replace("{" + name + "}", value);
    }

    public static string text(string key, Dictionary<string, string> values)
    {
        string result = text(key);
        foreach (KeyValuePair<string, string> kvp in values)
        {
            result = result.Replace("{" + kvp.Key + "}", kvp.Value);
        }
        return result;
    }

    // one of the server's variants for key (Session.vary): returns its value, variant gets its id
    public static string vary(string key, out string variant)
    {
        variant = string.Empty;
        Dictionary<string, string> variants;
        if (!Session.vary.TryGetValue(key, out variants) || variants.Count == 0)
        {
            return string.Empty;
        }
        List<string> ids = new List<string>(variants.Keys);
        variant = ids[gameUtils.RandomIntInRange(0, ids.Count)];
        return variants[variant];
    }
}
