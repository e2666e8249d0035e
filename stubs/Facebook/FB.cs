// Stand-in for the Facebook Unity SDK (FB, FBResult, FbDebug, FBScreen): sign-in and Graph answered from graph.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Facebook;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);
    public enum HttpMethod { GET, POST, DELETE }
    public enum OGActionType { Send, AskFor, Turn }

    class FBRunner : MonoBehaviour
    {
        void Update()
        {
            FB.RunPending();
        }
    }
}

public class FBResult
{
    public string Text;
    public string Error;

    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }
}

public static class FbDebug
{
    public static void Info(string msg)
    {
        Debug.Log(msg);
    }
}

public static class FBScreen
{
    public static bool FullScreen { get; private set; }

    public static void SetResolution(int width, int height, bool fullscreen)
    {
        // Only stores the fullscreen flag here; the real SDK also resizes the canvas to the given
        // width and height.
        FullScreen = fullscreen;
    }
}

public static class FB
{
    public static string graphFile = Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json");
    public static string deepLink; // the address the canvas app was opened with (a notification's link), or null
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = "";
    public static string AppId { get { return (string)Graph["app_id"]; } }

    static JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static JsonObject graph;
    static string graphLoadedFrom;
    static int lastId;
    static FBRunner runner;
    static List<Action> pending = new List<Action>();

    static FB()
    {
        Engine.onReset += () => { graph = null; IsLoggedIn = false; UserId = ""; pending.Clear(); };
    }

    static JsonObject Graph
    {
        get
        {
            if (graph == null || graphLoadedFrom != graphFile)
            {
                graph = JsonNode.Parse(File.ReadAllText(graphFile)).AsObject();
                graphLoadedFrom = graphFile;
            }
            return graph;
        }
    }

    // Answers reach the caller on the next frame, as the SDK's do (callers set state after the call).
    static void Later(Action action)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("FacebookSDK");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<FBRunner>();
        }
        pending.Add(action);
    }

    internal static void RunPending()
    {
        List<Action> now = pending;
        pending = new List<Action>();
        foreach (Action action in now)
        {
            action();
        }
    }

    static void Answer(FacebookDelegate callback, string text, string error = null)
    {
        if (callback != null)
        {
            Later(() => callback(new FBResult(text, error)));
        }
    }

    public static void Init(Action onInitComplete)
    {
        Later(onInitComplete);
    }

    /// <summary>
    /// Signs in at once as the user in graph.json and ignores scope; the real SDK shows a login
    /// dialog and grants the requested permissions.
    /// </summary>
    public static void Login(string scope, FacebookDelegate callback)
    {
        string id = (string)Graph["user"]["id"];
        Later(() =>
        {
            IsLoggedIn = true;
            UserId = id;
            if (callback != null)
            {
                callback(new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + id + "\",\"access_token\":\"token-" + id + "\"}"));
            }
        });
    }

    /// <summary>
    /// Answered from graph.json, not the Graph API. Only the current user's profile, friends and
    /// apprequests reads and request deletes are served, and other queries get an error body.
    /// </summary>
    public static void API(string query, HttpMethod method, FacebookDelegate callback)
    {
        string error = null;
        string text = Query(query, method, ref error);
        Answer(callback, text, error);
    }

    static string Query(string query, HttpMethod method, ref string error)
    {
        string[] parts = query.Split('?');
        string[] path = parts[0].Trim('/').Split('/');
        string fields = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
        JsonObject user = Graph["user"].AsObject();
        string id = path[0] == "me" ? (string)user["id"] : path[0];

        if (!IsLoggedIn)
        {
            error = "An active access token must be used to query information about the current user.";
        }
        else if (method == HttpMethod.DELETE && path.Length == 1)
        {
            JsonArray requests = Graph["apprequests"].AsArray();
            JsonNode request = requests.FirstOrDefault(r => (string)r["id"] == id);
            if (request != null)
            {
                requests.Remove(request);
                return "true";
            }
            error = "Unknown request " + id;
        }
        else if (method == HttpMethod.GET && id == (string)user["id"])
        {
            if (path.Length == 1)
            {
                JsonObject me = Person(user, "");
                if (Regex.IsMatch(fields, @"(^|[=,])friends\."))
                {
                    me["friends"] = People("friends", fields);
                }
                if (fields.Contains("invitable_friends"))
                {
                    me["invitable_friends"] = People("invitable_friends", fields);
                }
                return me.ToJsonString(json);
            }
            if (path[1] == "friends")
            {
                return People("friends", fields).ToJsonString(json);
            }
            if (path[1] == "apprequests")
            {
                return new JsonObject { ["data"] = Graph["apprequests"].DeepClone() }.ToJsonString(json);
            }
        }
        if (error == null)
        {
            error = "Unsupported " + method + " request: " + query;
        }
        return new JsonObject { ["error"] = new JsonObject { ["message"] = error } }.ToJsonString(json);
    }

    static JsonObject People(string key, string fields)
    {
        JsonArray data = new JsonArray();
        foreach (JsonNode p in Graph[key].AsArray())
        {
            if (key != "friends" || (bool?)p["installed"] != false)
            {
                data.Add(Person(p, fields));
            }
        }
        return new JsonObject { ["data"] = data };
    }

    static JsonObject Person(JsonNode p, string fields)
    {
        JsonObject o = new JsonObject { ["id"] = (string)p["id"], ["first_name"] = (string)p["first_name"], ["name"] = (string)p["name"] };
        Match size = Regex.Match(fields, @"picture\.width\((\d+)\)\.height\((\d+)\)");
        if (size.Success)
        {
            string url = "/" + o["id"] + "/picture?width=" + size.Groups[1] + "&height=" + size.Groups[2];
            o["picture"] = new JsonObject { ["data"] = new JsonObject { ["url"] = url, ["is_silhouette"] = false } };
        }
        return o;
    }

    static void Request(string[] to, FacebookDelegate callback)
    {
        JsonArray recipients = new JsonArray();
        foreach (string uid in to ?? new string[0])
        {
            recipients.Add(uid);
        }
        Answer(callback, new JsonObject { ["request"] = (++lastId).ToString(), ["to"] = recipients }.ToJsonString(json));
    }

    /// <summary>
    /// Shows no dialog and sends nothing here; it only answers with a new numeric request id and
    /// the given recipients.
    /// </summary>
    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        Request(to, callback);
    }

    public static void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string data, string title, FacebookDelegate callback)
    {
        Request(to, callback);
    }

    /// <summary>
    /// Posts nothing; it answers with a made-up post id built from the user id and a counter.
    /// </summary>
    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
    {
        Answer(callback, new JsonObject { ["id"] = UserId + "_" + (++lastId) }.ToJsonString(json));
    }

    public static void GetDeepLink(FacebookDelegate callback)
    {
        Answer(callback, deepLink);
    }

    public static class Canvas
    {
        /// <summary>
        /// Always fails as unpaid here, where the real SDK opens the payment dialog.
        /// </summary>
        public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate callback)
        {
            Answer(callback, "{\"error_code\":1383010,\"error_message\":\"Payments are not available: the order is unpaid.\"}", "unpaid");
        }
    }
}
