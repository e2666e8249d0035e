/*
 * Connects the game to Facebook through the Unity Facebook SDK. It initializes the SDK, logs the
 * player in, and fetches the player's profile, friend lists and incoming app requests. It also
 * sends app requests and feed posts. Every network call is asynchronous: results land in callbacks
 * that fill Session fields and set the isXxxReady flags, which callers poll through the IsXxx
 * methods. Outgoing requests embed a small JSON payload whose "type" tag FBRequestsDataCallback
 * reads back when requests are loaded. One activeCallback slot holds the caller's continuation for
 * the feed, send-lives and read-requests flows, and invokeActiveCallback fires and clears it.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using Facebook;
using MiniJSON;

public class FBService : INetworkService
{
    /// <summary>
    /// Set only inside onFBInitComplete, so it stays false until the SDK answers FB.Init.
    /// </summary>
    bool isFBInitCompleted;
    bool isUserLoggedIn;
    bool isFriendsDataReady;
    bool isAllFriendsDataReady;
    bool isRequestsDataReady;
    /// <summary>
    /// Holds one pending continuation. A later SendNewsAboutLevelIsCompleted, SendLivesToFriends or
    /// readRequests call replaces any callback still waiting, and invokeActiveCallback runs it at
    /// most once before clearing it.
    /// </summary>
    Action activeCallback;

    #region INetworkService implementation

    public string GetNetworkName()
    {
        return "Facebook";
    }

    public void StartService()
    {
         // Does nothing unless GLOBALS.supportFB is set; the login-button listener is registered
         // before FB.Init is called.
         if (GLOBALS.supportFB)
        {
            preInit();
            App.log("=++========StartFbManager==========");
            Messenger.AddListener("fbLoginClicked", onFbLoginClicked);

            initFB();
        }
    }

    void OnDisable()
    {
        Messenger.RemoveListener("fbLoginClicked", onFbLoginClicked);
    }

    void preInit()
    {
    }

    public bool IsUserLoggedIn()
    {
        return isUserLoggedIn;
    }

    public bool IsFriendsDataReady()
    {
        return isFriendsDataReady;
    }

    public bool IsAllFriendsDataReady()
    {
        return isAllFriendsDataReady;
    }

    public bool IsRequestsDataReady()
    {
        return isRequestsDataReady;
    }

    /// <summary>
    /// Starts an asynchronous fetch; poll IsFriendsDataReady to know when Session.friendsData has
    /// been refilled.
    /// </summary>
    public void GetFriendsData()
    {
        GetFBFriendsDataAPI();
    }
    public void GetAllFriendsData()
    {
        GetAllFBFriendsDataAPI();
    }

    public void InviteFriends()
    {
        App.log("show invite dialog here");

        // Passes null for recipients and filters, so this call names no friends itself. The JSON
        // payload tags the request as sent_invite with the player's uid and JSON-escaped first
        // name, and FBRequestsDataCallback drops that type when loading requests.
        FB.AppRequest(App.text("sentinvite_request_message"), null, null, null, null, "{\"type\":\"sent_invite\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}", App.text("sentinvite_request_title"), appRequestCallbackInvite);
    }

    public string GetProfilePicURL(string uid, int size)
    {
        return FBUtil.GetPictureURL(uid, size, size);
    }

    public void SendHeartToFriends(List<string> uids, FacebookDelegate result = null)
    {
        App.log("Send to " + uids.Count);
        string dataString = "{\"type\":\"sent_live\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}";
        // A caller-supplied delegate replaces appRequestCallbackSendHeart entirely, so in that
        // case the per-friend heart send dates are not recorded here.
        FacebookDelegate callback = result == null ? appRequestCallbackSendHeart : result; 
        FB.AppRequest(App.text("sentlife_request_message"), OGActionType.Send, GLOBALS.LifeId, uids.ToArray(), dataString, App.text("sentlife_request_title"), callback);

    }

    public void SendInviteToFriends(List<string> uids)
    {
        FbDebug.Info("Send invite to " + uids.Count);

        string dataString = "{\"type\":\"sent_invite\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}";

        foreach (string s in uids)
        {
            // Each uid is stored as invitable before the request is sent, whatever the dialog's
            // outcome.
            StorageManager.GetInstance().AddInvitable(s);
        }

        FB.AppRequest(App.text("sentinvite_request_message"), OGActionType.Send, GLOBALS.LifeId, uids.ToArray(), dataString, App.text("sentinvite_request_title"), appRequestCallbackInvite);
    }

    public void SendNewsAboutLevelIsCompleted(int levelNum, LevelResult levelResult, Action callback)
    {
        FbDebug.Info("Send feed about complete level " + levelNum);

        string img;
        // App.vary returns the feed picture link and outputs img, which is appended as the v
        // parameter to both the feed link and the congratulate action link.
        string link = App.vary("level_compl_img", out img);

        // Chooses singular or plural for the description, e.g. 1 gives "1 star" and 3 gives "3
        // stars".
        string stars = levelResult.stars == 1 ? levelResult.stars + " star" : levelResult.stars + " stars";
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("level", levelNum.ToString());
        dict.Add("score", levelResult.score.ToString());
        string feedLinkCaption = App.text("feed_level_complete_link_caption", dict);

        string actionLinkURL = "https://apps.facebook.com/" + FB.AppId + "/?ref=congratulate&player=" + FB.UserId  + "&v=" + img;
        FB.Feed("", "https://apps.facebook.com/" + FB.AppId + "/?ref=completelevel&v=" + img, App.text("feed_level_complete_link_name"), 
            feedLinkCaption,
            App.text("feed_level_complete_link_description", "stars", stars), link, string.Empty, 
            App.text("action_congratulate_player", "first_name", Session.first_name), 
            actionLinkURL, string.Empty, null, appSendNewsAboutLevelIsCompletedCallback);

        // The caller's continuation is stored for appSendNewsAboutLevelIsCompletedCallback, which
        // fires it once whatever the outcome.
        activeCallback = callback;
    }

    void appSendNewsAboutLevelIsCompletedCallback(FBResult result)
    {
        try
        {
            if (result != null)
            {
                App.log(result.Text);
                // The response is parsed as a JSON object: a "cancelled" key means the player
                // closed the dialog, an "id" key means the post was created, and anything else is
                // logged as a failure.
                var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
                object val;
                if (dict.TryGetValue("cancelled", out val))
                {
                    App.log("Feed cancelled");
                }
                else if (dict.TryGetValue("id", out val))
                {
                    App.log("Feed sent");
                }
                else
                {
                    App.log("Something went wrong with the Feed");
                }
            }
            else
            {
       Session.communicationManager.Logger("Player sent a feed about level is completed", 2, "log", string.Empty);
            }
        }
        catch (Exception ex)
        {
            // A parse failure or a null dictionary lands here and is reported to the server logger
            // with the raw response; the active callback still runs afterwards.
            Session.communicationManager.Logger("Exception on Facebook response. FB returns |" + result.Text + "|", 2, "error", ex.ToString());
        }

        invokeActiveCallback();
    }

    void appRequestCallbackInvite(FBResult result)
    {
        appRequestCallbackProcess("invite", result);
    }

    void appRequestCallbackSendHeart(FBResult result)
    {
        appRequestCallbackProcess("sendHeart", result);
    }

    void appRequestCallbackAskForPass(FBResult result)
    {
        appRequestCallbackProcess("askForPass", result);
    }

    void appRequestCallbackSendLive(FBResult result)
    {
        appRequestCallbackProcess("livePass", result);
    }

    void appRequestCallbackAskForLive(FBResult result)
    {
        appRequestCallbackProcess("askForLive", result);
    }

    void appRequestCallbackSendPass(FBResult result)
    {
        appRequestCallbackProcess("sendPass", result);
    }

    /// <summary>
    /// Shared handler for every app-request dialog. The type only changes what is logged, except
    /// "sendHeart", which also records a UTC send date per recipient in storage. A null result
    /// skips all handling, and text that is not a JSON object falls back to an empty dictionary so
    /// nothing counts as sent; in both cases any pending activeCallback is still fired at the end.
    /// </summary>
    void appRequestCallbackProcess(string type,  FBResult result)
    {
        if (result != null)
        {
            var dict = (Json.Deserialize(result.Text) as Dictionary<string, object>) ?? new Dictionary<string, object>();
            FbDebug.Info(result.Text);

            object val;
            if (dict.TryGetValue("cancelled", out val))
            {
                App.log("Request cancelled");
            }
            else if (dict.TryGetValue("request", out val))
            {
                App.log("Request sent");
                object to;
                // On success the response lists recipient ids under "to", which is cast to a list,
                // e.g. three recipients give a count of 3 in the log line.
                dict.TryGetValue("to", out to);
                if (type == "sendHeart")
                {
                    foreach (object oo in (List<object>)to)
                    {
                        StorageManager.GetInstance().SetHeartSendDateForUid(oo.ToString(), DateTime.UtcNow);
                    }
                    Session.communicationManager.Logger("Player sent heart to " + ((List<object>)to).Count + " friends", 2, "log", string.Empty);
                }
                else
                {
                      Session.communicationManager.Logger("Player sent " + type + " request  to " + ((List<object>)to).Count + " friends", 2, "log", string.Empty);
                }
            }
        }
        invokeActiveCallback();
    }

    /// <summary>
    /// Clears the slot after the call so a later response cannot run the same continuation twice.
    /// </summary>
    void invokeActiveCallback()
    {
        if (activeCallback != null)
        {
            activeCallback();
            activeCallback = null;
        }
    }

    #endregion

    void onFbLoginClicked()
    {
        App.log("=======onFbLoginClicked=========");
        LoginToFB();
    }

    void initFB()
    {
        // Skips FB.Init once onFBInitComplete has set the flag.
        if (!isFBInitCompleted)
        {
            App.log("======= NOT isFBInitCompleted. Call Init and wait in onFBInitComplete =========");
            FB.Init(onFBInitComplete);
        }
        else
        {
            App.log("======= isFBInitCompleted =========");
        }
    }

    // This function will be called after we get answer from FB.Init function. 
    // We are not neccesary to be authorized here. We need to call only this function once - after game is started.
    void onFBInitComplete()
    {
        App.log("========= onFBInitComplete =============");
        isFBInitCompleted = true;
        if (FB.IsLoggedIn)
        {
            isUserLoggedIn = true;
        }
        App.log("========= isUserLoggedIn =  " + isUserLoggedIn);
        // A session still valid from an earlier login skips the dialog: the uid is taken at once
        // and the first name is fetched through the Graph API.
        if (isUserLoggedIn)
        {
            isUserLoggedIn = true;
            Session.uid = FB.UserId;
            string url = "/" + FB.UserId + "?fields=first_name,id";
            FB.API(url, HttpMethod.GET, FBUserProfileCallback);
        }
        // If this game is loaded as fb canvas game we shoud immediately authorize on facebook server - simply because it is better for player
        else if (Session.isFBCanvas && GLOBALS.loginOnFBImplicitly)
        {
            LoginToFB();
        }
    }

    void LoginToFB()
    {
        App.log("======= LoginToFB =========");
        // Asks only for the user_friends permission. onFBLogin checks FB.IsLoggedIn rather than
        // the result, so a cancelled dialog only logs.
        FB.Login("user_friends", onFBLogin);
    }

    void onFBLogin(FBResult result)
    {
        FbDebug.Info("OnFBLogin called");

        if (FB.IsLoggedIn)
        {
            isUserLoggedIn = true;

            Session.uid = FB.UserId;

            FbDebug.Info("FB User id =" + FB.UserId);

            string url = "/" + FB.UserId + "?fields=first_name,id";
            FB.API(url, HttpMethod.GET, FBUserProfileCallback);
        }
        else
        {
            FbDebug.Info("User canceled login");
        }
    }

    /// <summary>
    /// On any non-empty error the method returns and Session.first_name keeps its previous value.
    /// Otherwise the name is saved to storage only when a uid is set and the stored uid still reads
    /// "0".
    /// </summary>
    void FBUserProfileCallback(FBResult result)
    {
        if (result.Error != null && result.Error != string.Empty)
        {
            FbDebug.Info("Result return error: " + result);
            FbDebug.Info(result.Text);
            FbDebug.Info(result.Error);
            Session.communicationManager.Logger("FBUserProfileCallback error. " + result.Text, 3, "error", result.Error);
            return;
        }

        Dictionary<string, string> profile = FBUtil.DeserializeJSONProfile(result.Text);
        Session.first_name = profile["first_name"];

        if (Session.uid != string.Empty && StorageManager.GetInstance().GetStoredUid() == "0")
        {
            StorageManager.GetInstance().SetStoredName(Session.first_name);
        }
    }

    void GetFBFriendsDataAPI()
    {
        // The ready flag is cleared before the request so polling callers wait for the new data.
        // If the user is not logged in, nothing is requested and the flag stays false.
        isFriendsDataReady = false;
        if (FB.IsLoggedIn)
        {
            // Asks for 120x120 pictures; FBFriendsDataCallback marks every entry from this
            // endpoint as a player.
            string url = "/" + FB.UserId + "/friends?fields=first_name,id,picture.width(" + 120 + ").height(" + 120 + ")";
            FB.API(url, HttpMethod.GET, FBFriendsDataCallback);
        }
    }

    void GetAllFBFriendsDataAPI()
    {
        isAllFriendsDataReady = false;
        if (FB.IsLoggedIn)
        {
            // One request fetches both friends who use the app and invitable friends, each with a
            // 120x120 picture.
            string url = "/" + FB.UserId + "?fields" 
                + "=friends.fields(first_name,id,picture.width(" + 120 + ").height(" + 120 + "))"
                + ",invitable_friends.fields(first_name,id,picture.width(" + 120 + ").height(" + 120 + "))";
            FB.API(url, HttpMethod.GET, FBAllFriendsDataCallback);
        }
    }

    /// <summary>
    /// On error the method returns before touching Session.friendsData, so isFriendsDataReady stays
    /// false. Otherwise the list is rebuilt from scratch from the "data" array.
    /// </summary>
    void FBFriendsDataCallback(FBResult result)
    {
        if (result.Error != null && result.Error != string.Empty)
        {
            FbDebug.Info("Result return error: " + result);
            FbDebug.Info(result.Text);
            FbDebug.Info(result.Error);
            Session.communicationManager.Logger("FBFriendsDataCallback. " + result.Text, 3, "error", result.Error);
            return;
        }

        var dictResult = Json.Deserialize(result.Text) as Dictionary<string, object>;
        var data = (List<object>)dictResult["data"];

        App.log("friends with app:" + data.Count());

        Session.friendsData = new List<FriendsData>();
        foreach (Dictionary<string, object> dict in data)
        {
            Session.friendsData.Add(new FriendsData()
            {
                first_name = dict["first_name"].ToString(),
                isPlayer = true,
                uid = dict["id"].ToString(),
                picture_url = FBUtil.DeserializePictureURLObject(dict["picture"])
            });
        }
        App.log("Inside callback: " + Session.friendsData.Count);

        isFriendsDataReady = true;
    }

    void FBAllFriendsDataCallback(FBResult result)
    {
        if (result.Error != null && result.Error != string.Empty)
        {
            FbDebug.Info("Result return error: " + result);
            FbDebug.Info(result.Text);
            FbDebug.Info(result.Error);
            Session.communicationManager.Logger("FBAllFriendsDataCallback. " + result.Text, 3, "error", result.Error);
            return;
        }

        Session.AllFriendsData = new List<FriendsData>();
        var data = FBUtil.DeserializeJSONAllFriends(result.Text);

            double numericId;
        foreach (Dictionary<string, object> dict in data)
        {
            // isPlayer is true only when the id parses as a number, e.g. "12345" gives true while
            // an id containing letters gives false, so in the merged list only entries with
            // numeric ids are flagged as players.
            Session.AllFriendsData.Add(new FriendsData()
            {
                first_name = dict["first_name"].ToString(),
                isPlayer = double.TryParse(dict["id"].ToString(), out numericId),
                uid = dict["id"].ToString(),
                picture_url = FBUtil.DeserializePictureURLObject(dict["picture"])
            });
        }
        isAllFriendsDataReady = true;
    }

    public void AskForPass(List<string> uids)
    {
        // The asked_for_pass type tag is read back by FBRequestsDataCallback as RequestItem.type
        // when requests are loaded.
        string dataString = "{\"type\":\"asked_for_pass\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}";
        FB.AppRequest(App.text("askedforpass_request_message"), OGActionType.AskFor, GLOBALS.PassId, uids.ToArray(), dataString, App.text("askedforpass_request_title"), appRequestCallbackAskForPass);
        App.log("ASK " + uids.Count + " for PASS");
    }

    public void AskForLives(List<string> uids)
    {
        string dataString = "{\"type\":\"asked_for_live\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}";
        App.log(dataString);
        FB.AppRequest(App.text("askedforlife_request_message"), OGActionType.AskFor, GLOBALS.LifeId, uids.ToArray(), dataString, App.text("askedforlife_request_title"), appRequestCallbackAskForLive);

        App.log("ASK " + uids.Count + " for Lives");
    }

    /// <summary>
    /// Only the uid of each RequestItem is used. The callback is stored after the request starts
    /// and is fired by appRequestCallbackProcess through invokeActiveCallback.
    /// </summary>
    public void SendLivesToFriends(List<RequestItem> items, Action callback)
    {
        List<string> uids = new List<string>();
        foreach (RequestItem item in items)
        {
            uids.Add(item.uid);
        }

        string dataString = "{\"type\":\"sent_live\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}";
        FB.AppRequest(App.text("sentlife_request_message"), OGActionType.Send, GLOBALS.LifeId, uids.ToArray(), dataString, App.text("sentlife_request_title"), appRequestCallbackSendLive);
        activeCallback = callback;
        App.log("SEND Lives to " + uids.Count);
    }

    public void SendPassesToFriends(List<RequestItem> items)
    {
        List<string> uids = new List<string>();
        foreach (RequestItem item in items)
        {
            uids.Add(item.uid);
        }

        string dataString = "{\"type\":\"sent_pass\",\"uid\":\"" + Session.uid + "\",\"name\":" + Json.Serialize(Session.first_name) + "}";
        FB.AppRequest(App.text("sentpass_request_message"), OGActionType.Send, GLOBALS.PassId, uids.ToArray(), dataString, App.text("sentpass_request_title"), appRequestCallbackSendPass);
        App.log("SEND Passes to " + items.Count);
    }

    public void readRequests(Action callback)
    {
        // Clears the ready flag so polling callers wait. The error path fires the callback without
        // setting the flag, while the success path sets the flag first.
        isRequestsDataReady = false;
        string dataString = "/" + FB.UserId + "/apprequests";
        FB.API(dataString, HttpMethod.GET, FBRequestsDataCallback);
        activeCallback = callback;
    }

    void FBRequestsDataCallback(FBResult result)
    {
        if (result.Error != null && result.Error != string.Empty)
        {
            FbDebug.Info("Result return error: " + result);
            FbDebug.Info(result.Text);
            FbDebug.Info(result.Error);
            Session.communicationManager.Logger("FBRequestsDataCallback. " + result.Text, 3, "error", result.Error);
            invokeActiveCallback();
            return;
        }

        // The list is rebuilt on each load; payload keys that are missing default to empty
        // strings.
        Session.requestsData = new List<RequestItem>();

        var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;

        var requests = (List<object>)dict["data"];


        foreach (var item in requests)
        {
            string reqid = (string)(((Dictionary<string, object>)item)["id"]);

            var requestData = Json.Deserialize((string)(((Dictionary<string, object>)item)["data"])) as Dictionary<string, object>;

            string type = string.Empty;
            string uid = string.Empty;
            string name = string.Empty;

            object typeValue;
            object uidValue;
            object nameValue;
            if (requestData.TryGetValue("type", out typeValue))
            {
                type = (string)typeValue;
            }
            if (requestData.TryGetValue("uid", out uidValue))
            {
                uid = (string)uidValue;
            }
            if (requestData.TryGetValue("name", out nameValue))
            {
                name = (string)nameValue;
            }

            // A request id seen earlier in this load is skipped.
            if (Session.requestsData.Find(x => x.reqid == reqid) != null)
            {
                // Already exist
                continue;
            }

            // A second request with the same sender uid and type is skipped too, e.g. two
            // sent_live requests from one friend yield one RequestItem.
            if (Session.requestsData.Find(x => x.uid == uid && x.type == type) != null)
            {
                // Already exist
                continue;
            }

            // Invites are dropped entirely, after the dedup checks.
            if (type == "sent_invite")
            {
                continue;
            }

            Session.requestsData.Add(new RequestItem()
            {
                reqid = reqid,
                uid = uid,
                name = name,
                type = type,
            });
        }

        isRequestsDataReady = true;
        invokeActiveCallback();
    }

    public void deleteRequest(string reqid)
    {
        // Deletes with no callback, so the result is not observed.
        FB.API("/" + reqid, HttpMethod.DELETE, null);
    }
}
