/*
 * Static helpers for GameObject lookup, random numbers, text formatting and screen size, with no
 * shared state between them. The random helpers and Shuffle all draw from Unity's global random
 * generator, so calls to them advance one common sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class gameUtils
{
    // first child (active or not) with the tag; with recursive also deeper descendants
    public static GameObject GetChildWithTag(GameObject parent, string tag, bool recursive = true)
    {
        Transform t = parent.transform;
        // Checks every direct child before descending, so a matching child wins over a matching
        // grandchild even when that grandchild sits under an earlier child.
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).gameObject.tag == tag)
            {
                return t.GetChild(i).gameObject;
            }
        }
        if (recursive)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject found = GetChildWithTag(t.GetChild(i).gameObject, tag, true);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    public static GameObject findPrefabByTargetMeta(GameObject[] prefabs, string type, string kind)
    {
        foreach (GameObject prefab in prefabs)
        {
            TargetMeta meta = prefab.GetComponent<TargetMeta>();
            // Both strings must match exactly, since == on strings is ordinal and case-sensitive;
            // prefabs without TargetMeta are skipped, and null comes back when nothing matches.
            if (meta != null && meta.type == type && meta.kind == kind)
            {
                return prefab;
            }
        }
        return null;
    }

    public static float RandomFloatInRange(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    // max is excluded
    public static int RandomIntInRange(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static void Shuffle<T>(List<T> list)
    {
        // This is a Fisher–Yates shuffle in place. Each slot from the end takes a random element
        // from 0..i, with i+1 as the exclusive bound so an element may stay where it is. Lists of
        // 0 or 1 items are left unchanged.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    // "mm:ss", or "h:mm:ss" from an hour up
    public static string getClockString(float seconds)
    {
        // Rounds up, so 59.2 s shows as 01:00, and negative values clamp to 0. For example, 3725 s
        // gives 1 hour, 2 minutes and 5 seconds, which prints as 1:02:05.
        int total = Math.Max(0, (int)Math.Ceiling(seconds));
        int hours = total / 3600;
        int minutes = (total % 3600) / 60;
        int secs = total % 60;
        if (hours > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
        }
        return string.Format("{0:00}:{1:00}", minutes, secs);
    }

    public static string Base64Encode(string plainText)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
    }

    public static string Base64Decode(string encodedText)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(encodedText));
    }

    // "a=1&b=2" (a leading "?" is skipped) -> {a:1, b:2}
    public static Dictionary<string, string> parseURLParams(string query)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // A pair without '=' maps to an empty value, and a repeated key keeps its last value. '+'
        // becomes a space only in values and before unescaping, so '?a=1+2&b' gives a → "1 2" and
        // b → "".
        foreach (string pair in query.TrimStart('?').Split('&'))
        {
            if (pair == string.Empty)
            {
                continue;
            }
            int pos = pair.IndexOf('=');
            string key = Uri.UnescapeDataString(pos < 0 ? pair : pair.Substring(0, pos));
            string value = pos < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(pos + 1).Replace('+', ' '));
            result[key] = value;
        }
        return result;
    }

    // screen diagonal in inches on a mobile screen, 0 when unknown
    public static float MobileScreenSize()
    {
        // Zero covers both non-mobile screens and an unknown dpi. For example, 1080x1920 at 480
        // dpi is 2.25 by 4 inches, a diagonal of about 4.59.
        if (!GLOBALS.IsMobileScreen || Screen.dpi <= 0)
        {
            return 0;
        }
        float w = Screen.width / Screen.dpi;
        float h = Screen.height / Screen.dpi;
        return (float)Math.Sqrt(w * w + h * h);
    }
}
