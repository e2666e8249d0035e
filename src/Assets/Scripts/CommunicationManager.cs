/*
 * Keeps the game's local storage and the backbone server in step and pushes player events to the
 * server. Start launches polling coroutines that build lists of PostPackData requests, each tagged
 * with an actionId, and send each list as one batch. Every reply comes back through
 * backboneResponse, which hands each key of the returned JSON to a handler that writes into
 * StorageManager or Session. Level results and purchase receipts stay in local storage until the
 * server confirms them, so later cycles send them again. Only the instance stored in
 * Session.communicationManager subscribes to level-completion events.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class CommunicationManager : MonoBehaviour
{
    /// <summary>
    /// Cached StorageManager instance used by most methods; externalChange and setUpGameConfig
    /// reassign it before use, and several methods take their own local copy instead.
    /// </summary>
    StorageManager sm = StorageManager.GetInstance();
    /// <summary>
    /// The first instance to wake claims the shared Session slot; any later instance leaves it
    /// untouched and, as OnEnable shows, never subscribes to LevelCompleted.
    /// </summary>
    private void Awake()
	{
		if(Session.communicationManager == null)
		{
            Session.communicationManager = this;
        }
    }

	/// <summary>
	/// Only the registered instance subscribes, so one LevelCompleted broadcast queues and sends a
	/// result once rather than once per instance.
	/// </summary>
	void OnEnable()
	{
		if(Session.communicationManager == this)
		{
			Messenger<int, LevelResult>.AddListener("LevelCompleted", onLevelCompleted);
		}

	}

	/// <summary>
	/// Must use the same event name and delegate as OnEnable, or the listener is not removed.
	/// </summary>
	void OnDisable()
	{
		if(Session.communicationManager == this)
		{
			Messenger<int,LevelResult>.RemoveListener("LevelCompleted", onLevelCompleted);
		}
				
	}

	void Start()
	{
        // These coroutines are started by method name, so renaming any of these methods stops it
        // from running without causing a compile error.
        StartCoroutine("KeepFriendsDataUpdated");
        StartCoroutine("LevelConfDataUpdated");

        StartCoroutine("sendingUnibillReceiptsWatcher");

        StartCoroutine("passWatcher");

        StartCoroutine("lotoWatcher");
    }

    IEnumerator test()
    {
        yield return new WaitForSeconds(3f);

        string receipt = "receiptA";
        PurchasableItem item = new PurchasableItem();
        PurchaseEvent e = new PurchaseEvent(item, receipt);
        SendUnibillReceipt(e);

        yield return new WaitForSeconds(2f);

        receipt = "receiptB";
        item = new PurchasableItem();
        e = new PurchaseEvent(item, receipt);
        SendUnibillReceipt(e);
    }

    

    /// <summary>
    /// Every sendLotoUpdateInterval seconds this sends syncLT, but only when a loto time is stored
    /// (-1 means none) and more than one level is unlocked. addOneTimeInitialRequest uses the same
    /// test for the initial request.
    /// </summary>
    IEnumerator lotoWatcher()
    {
        StorageManager sm = StorageManager.GetInstance();
        while(true)
        {
            yield return new WaitForSeconds(GLOBALS.sendLotoUpdateInterval);

            if (sm.GetLotoTime() != -1 && sm.GetUnlockedLevel()>1)
            {
                sendSyncLotoTime();
            }
        }
    } 

    /// <summary>
    /// While a pass is active, this sends syncPassTime about every 10 seconds until the server has
    /// returned a remaining time. Once Session.secondsToPass holds anything other than -1, each
    /// cycle first waits 600 seconds, so the period becomes about 610 seconds. syncPassTimeResponse
    /// sets the value back to -1 when the pass runs out.
    /// </summary>
    IEnumerator passWatcher()
    {
        yield return new WaitForSeconds(2);
        while (true)
        {
            while (!IsConnected())
            {
                yield return null;
            }

            if (FinanceManager.IsPassActive())
            {
                if (Session.secondsToPass != -1)
                {
                    yield return new WaitForSeconds(600);
                }

                List<PostPackData> batch = new List<PostPackData>();

                batch.Add(sendSyncPassTime());
                Session.BackboneService.SendBatch(batch, backboneResponse);

            }

            yield return new WaitForSeconds(10);
        }

    }

    /// <summary>
    /// Sends the stored loto time at once as a one-request batch; syncLotoTime handles the reply.
    /// </summary>
    public void sendSyncLotoTime()
    {
        List<PostPackData> batch = new List<PostPackData>();

        batch.Add(sendLotoTimeRequest());
        Session.BackboneService.SendBatch(batch, backboneResponse);

    }


    public void SendHeartTo(string uid)
    {
        Session.NetworkService.SendHeartToFriends(new List<string>() { uid }, null);
    }

	public void SendInviteTo(string uid)
	{
		Session.NetworkService.SendInviteToFriends(new List<string>() { uid });
	}

	public void SendHeartTo(List<string> uids)
    {
        Session.NetworkService.SendHeartToFriends(uids, null);
    }

    public void SendNewsAboutLevelIsCompleted(int levelNum, LevelResult levelReult, Action callback)
    {
        Session.NetworkService.SendNewsAboutLevelIsCompleted(levelNum, levelReult, callback);
    }

    /// <summary>
    /// Runs once, and only when the player is not logged in; a logged-in session gets the same
    /// initial requests from KeepFriendsDataUpdated instead. It sends the one-time config requests
    /// together with any stored purchase receipts, and sends nothing when both are empty.
    /// </summary>
    IEnumerator LevelConfDataUpdated()
    {
        if (IsStandAlone()){
            while (!IsConnected())
            {
                yield return null;
            }


            List<PostPackData> batch = new List<PostPackData>();
            addOneTimeInitialRequest(batch);


            PostPackData pUnibill = packUnibillReceipts();
            if (pUnibill != null)
            {
                batch.Add(pUnibill);
            }

            if (batch.Count > 0)
            {
                Session.BackboneService.SendBatch(batch, backboneResponse);
            }

        }
    }

    /// <summary>
    /// Main sync loop, checked every 0.3 seconds; a full cycle runs only when
    /// IsReadyToGetFriendsData allows it. The reply to the batch built here is read in
    /// backboneResponse's key order, not in the order the requests are added here.
    /// </summary>
    IEnumerator KeepFriendsDataUpdated()
    {
        while (true)
        {
            if (IsReadyToGetFriendsData())
            {
                // If the session uid differs from the stored one, the local player data is first
                // sent as replacePlayer. The loop then waits here, checking every 0.3 seconds,
                // until the stored uid matches Session.uid.
                if (!samePlayer())
                {
                    reloadActualPlayerData();
                }

                while (!samePlayer())
                {
                    yield return new WaitForSeconds(0.3f);
                }

                // The friends list must be fully loaded before the batch is built, because the
                // getFriendsData and getLevelResults payloads are made from Session.friendsData.
                Session.NetworkService.GetFriendsData();

                Session.NetworkService.GetAllFriendsData();
                while (!Session.NetworkService.IsFriendsDataReady())
                {
                    yield return new WaitForSeconds(0.3f);
                }

                // Stamped before sending, so the next cycle is timed from this point whether or
                // not the backbone replies.
                Session.lastFriendsDataUpdateTime = DateTime.Now;
                List<PostPackData> batch = new List<PostPackData>();
                batch.Add(updateFriendsDataFromBackbone());

                // Queued level results go into the batch only when the queue is non-empty; they
                // leave the queue only when levelResultResponse sees success.
                if (sm.GetQueue().ToList().Count>0)
                {
                    batch.Add(sendQueuedLevelResult());
                }

                batch.Add(sendSyncPlayedRequest());

                // Requests the friends' leaderboard for the highest unlocked level, with orBest
                // set.
                batch.Add(updateLevelResultsFromBackbone(StorageManager.GetInstance().GetUnlockedLevel(), true));

                batch.Add(sendSyncPassedBlocks());


                addOneTimeInitialRequest(batch);

                Session.BackboneService.SendBatch(batch, backboneResponse);

                // Picture downloads start after the batch is sent and run as separate coroutines,
                // one per uid.
                updateProfilePicSprites();
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Records a purchase as a JSON object of strings (UTC time, receipt, item id, name, prices,
    /// title, currency) and appends it to the stored receipt list. It then tries to send all stored
    /// receipts at once. A receipt stays stored until the server answers with code 0, so
    /// sendingUnibillReceiptsWatcher retries a failed send.
    /// </summary>
    public void SendUnibillReceipt(PurchaseEvent e)
    {
        PurchasableItem item = e.PurchasedItem;
        Dictionary<string, string> obj = new Dictionary<string, string>();
        obj.Add("date", DateTime.UtcNow.ToString());
        obj.Add("receipt", e.Receipt);
        obj.Add("id", item.Id);
        obj.Add("name", item.name);
        obj.Add("localizedPrice", item.localizedPrice.ToString());
        obj.Add("localizedPriceString", item.localizedPriceString);
        obj.Add("localizedTitle", item.localizedTitle);
        obj.Add("isoCurrencySymbol", item.isoCurrencySymbol);
        obj.Add("priceInLocalCurrency", item.priceInLocalCurrency.ToString());

        StorageManager.GetInstance().AddUnibillReceipt(MiniJSON.Json.Serialize(obj));

        processSendingUnibillReceipts();
    }

    /// <summary>
    /// Retries the stored receipts every 600 seconds; packUnibillReceipts returns null when none
    /// are stored, so an empty store sends nothing.
    /// </summary>
    IEnumerator sendingUnibillReceiptsWatcher()
    {
        while (true)
        {
            yield return new WaitForSeconds(600);

            if (IsConnected())
            {
                processSendingUnibillReceipts();
            }
            

        }
    }

    private void processSendingUnibillReceipts()
    {
        List<PostPackData> batch = new List<PostPackData>();
        PostPackData pUnibill = packUnibillReceipts();

        if (pUnibill != null)
        {
            batch.Add(pUnibill);
        }

        if (batch.Count > 0)
        {
            Session.BackboneService.SendBatch(batch, backboneResponse);
        }
    }


    /// <summary>
    /// Uploads the whole locally packed player record under replacePlayer;
    /// performActualPlayerReplacement unpacks the reply back into storage.
    /// </summary>
    private void reloadActualPlayerData()
    {

        string json = StorageManager.GetInstance().packPlayerData();
        List<PostPackData> batch = new List<PostPackData>();

        batch.Add(new PostPackData { actionId = "replacePlayer", data = json });

        Session.BackboneService.SendBatch(batch, backboneResponse);
    }

    /// <summary>
    /// Adds syncLevelsConfig and askForConfig, plus syncLT when a loto time is stored and more than
    /// one level is unlocked. Session.isInitialRequestSent is set only when the syncLevelsConfig
    /// reply is processed, so until then every batch built through this method repeats these
    /// requests.
    /// </summary>
    private void addOneTimeInitialRequest(List<PostPackData> batch)
    {
        StorageManager sm = StorageManager.GetInstance();

        if (!Session.isInitialRequestSent)
        {
            batch.Add(sendSyncLevelsConfig());
            batch.Add(sendGameParamRequest());

            if (sm.GetLotoTime() != -1 && sm.GetUnlockedLevel() > 1)
            {
                batch.Add(sendLotoTimeRequest());
            }

        }
    }

    /// <summary>
    /// True when the session uid equals the uid held in storage.
    /// </summary>
    private bool samePlayer()
    {
        return Session.uid == StorageManager.GetInstance().GetStoredUid();
    }

	/// <summary>
	/// Single reply handler for every batch and every single send. The reply is a JSON object whose
	/// keys mirror the actionIds sent. Each key present goes to its handler in the fixed order
	/// below, so one reply can update several areas. Several handlers cast without catching, so an
	/// exception in one section stops the sections after it.
	/// </summary>
	private void backboneResponse(string json)
	{
        var viewDict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        if (viewDict != null)
        {
            if (viewDict.ContainsKey("getFriendsData"))
            {
                receiveFriendsDataResponse(viewDict["getFriendsData"]);
            }

            if (viewDict.ContainsKey("unibillReceipts"))
            {
                receiveReceiptsResponse(viewDict["unibillReceipts"]);
            }

            if (viewDict.ContainsKey("getLevelResults"))
            {
                receiveLevelDataResponse(viewDict["getLevelResults"]);
            }

            if (viewDict.ContainsKey("levelResultPack"))
            {
                levelResultResponse(viewDict["levelResultPack"]);
            }

            if (viewDict.ContainsKey("syncPlayedLevels"))
            {
                syncPlayedLevelsResponse(viewDict["syncPlayedLevels"]);
            }

            if (viewDict.ContainsKey("syncPassedBlocks"))
            {
                syncPassedBlocksResponse(viewDict["syncPassedBlocks"]);
            }

            if (viewDict.ContainsKey("syncPassTime"))
            {
                syncPassTimeResponse(viewDict["syncPassTime"]);
            }

            if (viewDict.ContainsKey("syncLT"))
            {
                syncLotoTime(viewDict["syncLT"]);
            }

            if (viewDict.ContainsKey("syncLevelsConfig"))
            {
                syncLevelsConfig(viewDict["syncLevelsConfig"]);
            }

            if (viewDict.ContainsKey("askForConfig"))
            {
                setUpGameConfig(viewDict["askForConfig"]);
            }

            if (viewDict.ContainsKey("extChange"))
            {
                externalChange(viewDict["extChange"]);
            }

            if (viewDict.ContainsKey("externalNote"))
            {
                // The external note payload is passed unchanged to listeners of ExternalNote.
                Messenger<object>.Broadcast("ExternalNote", viewDict["externalNote"]);
            }


            if (viewDict.ContainsKey("replacePlayer"))
            {
                performActualPlayerReplacement(viewDict["replacePlayer"]);
            }


        }
        else
        {
            // A reply that does not parse to a JSON object is logged as an error at significance
            // 2, with the raw text base64-encoded as the extra field.
            Session.communicationManager.Logger("Backbone responsed with invalid data", 2, "error", json);
        }


	}

    /// <summary>
    /// Expects the replacePlayer value to be a JSON object and passes it to StorageManager to
    /// unpack into local storage.
    /// </summary>
    private void performActualPlayerReplacement(object jd)
    {
        Dictionary<string, object> val = (Dictionary<string, object>)jd;
        StorageManager.GetInstance().uppackPlayerData(val);
    }

    /// <summary>
    /// Refreshes the pictures of the player and of every entry in Session.friendsData; each
    /// download runs in its own coroutine, so they can finish in any order.
    /// </summary>
    private void updateProfilePicSprites()
    {
        string picURL = Session.NetworkService.GetProfilePicURL(Session.uid, 120);
        
        StartCoroutine(updateOneProfilePic(Session.uid, picURL));

        foreach (FriendsData friends in Session.friendsData)
        {
            picURL = Session.NetworkService.GetProfilePicURL(friends.uid, 120);
            StartCoroutine(updateOneProfilePic(friends.uid, picURL));
        }
	}

	public void updateProfilePic(string uid)
	{
		string picURL = Session.NetworkService.GetProfilePicURL(uid, 120);
		StartCoroutine(updateOneProfilePic(uid, picURL));
	}

	/// <summary>
	/// Downloads one picture and stores it in Session.profilePic as a sprite that covers the whole
	/// texture with a centre pivot, replacing any earlier sprite for that uid. An empty url skips
	/// the download. A download error or any exception leaves the previous entry as it was.
	/// </summary>
	IEnumerator updateOneProfilePic(string uid, string url)
	{
		if (url != string.Empty)
		{

			WWW loader = new WWW(url);
			yield return loader;
            try
            {
                Texture2D tex = loader.texture;
                if (loader.error == null)
                {
                    int width = loader.texture.width;
                    int height = loader.texture.height;
                    Sprite sp = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));

					if (Session.profilePic.ContainsKey(uid))
					{
						Session.profilePic[uid] = sp;
					}
					else
					{
						Session.profilePic.Add(uid, sp);
					}
				}
            }
            catch { }
        }

    }

    /// <summary>
    /// Applies the server's per-level scores and stars to storage and raises the unlocked level to
    /// the highest level returned, unless the player is an admin. Example: rows for levels 3, 7 and
    /// 5 with level 4 unlocked give maxLevel 7, so 7 becomes unlocked; with 9 unlocked nothing
    /// changes. The last play date is then set to now, and the next syncPlayedLevels request sends
    /// that date.
    /// </summary>
    private void syncPlayedLevelsResponse(object jd)
    {

        int maxLevel = 0;
        List<object> val = (List<object>)jd;
        foreach (Dictionary<string, object> row in val)
        {
            int score = Convert.ToInt32(row["score"].ToString());
            // stars and level go through Convert.ToInt16, so values outside -32768 to 32767 throw
            // OverflowException.
            int stars = Convert.ToInt16(row["stars"].ToString());
            int level = Convert.ToInt16(row["level"].ToString());

            sm.UpdateLevelResult(level, new LevelResult() { score = score, stars = stars });
            maxLevel = maxLevel > level ? maxLevel : level;

        }
        if (maxLevel>sm.GetUnlockedLevel() && !Session.isAdmin)
        {
            sm.SetUnlockedLevel(maxLevel);
        }

        StorageManager.GetInstance().SetLastPlayDate(DateTime.UtcNow);
        Messenger.Broadcast("ReloadMap");

    }

    /// <summary>
    /// Only ever raises the stored passed-block count. Example: with 2 stored locally, a server
    /// value of 3 stores 3, and a server value of 1 leaves 2.
    /// </summary>
    private void syncPassedBlocksResponse(object jd)
    {
        Dictionary<string, object> val = (Dictionary<string, object>)jd;
        int block = Convert.ToInt16(val["block"]);

        int local_pb = StorageManager.GetInstance().GetPassedBlocks();
        if (local_pb<block)
        {
            StorageManager.GetInstance().SetPassedBlocks(block);
        }
    }

    /// <summary>
    /// The remaining pass time arrives base64-encoded under ped and is decoded to whole seconds. A
    /// value of 0 means the pass has run out: the passed-block count goes up by one and
    /// secondsToPass returns to -1, which makes passWatcher poll every 10 seconds again.
    /// </summary>
    private void syncPassTimeResponse(object jd)
    {

        Dictionary<string, object> val = (Dictionary<string, object>)jd;
        int secondsLeft = Convert.ToInt32(gameUtils.Base64Decode(val["ped"].ToString()));
        Session.secondsToPass = secondsLeft;

        if (secondsLeft == 0)
        {
            int pb = StorageManager.GetInstance().GetPassedBlocks();
            StorageManager.GetInstance().SetPassedBlocks(pb + 1);
            Session.secondsToPass = -1;
        }

        App.log(secondsLeft);
    }



    /// <summary>
    /// Stores the server's code value as the new loto time; a value of -1 stops lotoWatcher from
    /// sending.
    /// </summary>
    private void syncLotoTime(object jd)
    {
        Dictionary<string, object> val = (Dictionary<string, object>)jd;
        int code = Convert.ToInt32(val["code"].ToString());

        StorageManager.GetInstance().SetLotoTime(code);
    }

    /// <summary>
    /// Stores each level's meta string as that level's JSON config. It then marks the one-time
    /// requests as done and stamps the update date that sendSyncLevelsConfig sends next time. An
    /// empty list still sets both.
    /// </summary>
    private void syncLevelsConfig(object jd)
    {

        List<object> val = (List<object>)jd;
        foreach (Dictionary<string, object> row in val)
        {
            int level = Convert.ToInt16(row["level"]);
            string metaStr = row["meta"].ToString();

            StorageManager.GetInstance().SetLevelJson(level, metaStr);
        }
        Session.isInitialRequestSent = true;
        sm.SetLastLevelsUpdateDate(DateTime.UtcNow);
    }

    /// <summary>
    /// Applies a list of overrides from the server to stored values. Each item carries a type, a
    /// name, and either a reset key or a val. Only the types string and int are acted on; other
    /// types are skipped. Any cast or conversion failure is logged and stops the rest of the list,
    /// while the items before it stay applied.
    /// </summary>
    private void externalChange(object data)
    {        
        sm = StorageManager.GetInstance();
        try
        {
            List<object> jdata = (List<object>)data;
            foreach (object obj in jdata)
            {
                Dictionary<string, object> itemObj = (Dictionary<string, object>)obj;

                string type = itemObj["type"].ToString();


                string varName = itemObj["name"].ToString();

                if (itemObj.ContainsKey("reset"))
                {
                    if (type == "string")
                    {
                        sm.extResetStringVal(varName);
                    }
                    else if (type == "int")
                    {
                        sm.extResetIntVal(varName);
                    }
                }
                else
                {
                    if (type == "string")
                    {
                        sm.extSetStringVal(varName, itemObj["val"].ToString());
                    }
                    else if (type == "int")
                    {
                        // Example: an item with type int, name x and val "5" stores 5 under x; a
                        // non-numeric val throws FormatException into the catch below.
                        int val = Convert.ToInt32(itemObj["val"].ToString());
                        sm.extSetIntVal(varName, val);
                    }
                }
            }
            
        }
        catch (Exception e)
        {
            string trace = e.StackTrace.ToString();
            Logger(e.Message, 1, "error", trace);
        }
    }

    /// <summary>
    /// Applies the askForConfig reply. Keys are handled in the order written, and any exception is
    /// caught once at the end and logged. A failure therefore skips every step after it, including
    /// the vary table and the deep-link check.
    /// </summary>
    private void setUpGameConfig(object jdata)
    {
        sm = StorageManager.GetInstance();

        try
        {
            Dictionary<string, object> gameKeys = (Dictionary<string, object>)jdata;
            if (gameKeys.ContainsKey("evalOneTime"))
            {
                byte[] data = Convert.FromBase64String(gameKeys["evalOneTime"].ToString());
                string ss = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);

            }

            if (gameKeys.ContainsKey("ecn"))
            {
                // When the server's code number differs from the stored one, it is stored. The
                // evalCode that comes with it is written only if it differs from the code held for
                // that number. Its date is stamped under that number, so the next askForConfig
                // reports it as ecnd.
                int ecn = Convert.ToInt16(gameKeys["ecn"]);
                int lsEcn = sm.GetEvalCodeNum();

                if (ecn != lsEcn)
                {
                    sm.SetEvalCodeNum(0, ecn);
                }

                if (gameKeys.ContainsKey("evalCode"))
                {
                    string code = gameKeys["evalCode"].ToString();

                    if (code != sm.GetEvalCode(ecn))
                    {
                        sm.SetEvalCode(code, 0);
                        sm.SetEvalCodeDate(DateTime.UtcNow, ecn);
                    }
                }
            }

            if (gameKeys.ContainsKey("lbd"))
            {
                // blevel is read whenever lbd is present, so an lbd without blevel throws and ends
                // the method here.
                Session.bonusCode = gameKeys["lbd"].ToString();
                Session.bonusLevel = Convert.ToInt16(gameKeys["blevel"].ToString());

                App.log("Set bonus code = "+Session.bonusCode + ", will show after lifeLeft = " + Session.bonusLevel);
            }

            // Wipes all player storage and asks the map to reload.
            if (gameKeys.ContainsKey("resetPlayerNow"))
            {
                StorageManager.GetInstance().removeAllPlayerStorage();
                Messenger.Broadcast("ReloadMap");
            }

            if (gameKeys.ContainsKey("log"))
            {
                Session.logSignificance = Convert.ToInt16(gameKeys["log"]);

                //logging is off until client gets "log" command with specially set int significance
                //logging is turned off when set to 0

            }


            if (gameKeys.ContainsKey("logLevelResult"))
            {
                Session.isSendLevelLog = Convert.ToBoolean(gameKeys["logLevelResult"]);
            }

            if (gameKeys.ContainsKey("errorlog"))
            {
                Session.errorlogSignificance = Convert.ToInt16(gameKeys["errorlog"]);
            }

            if (gameKeys.ContainsKey("reportQuery"))
            {
                Session.isQueryReporting = Convert.ToBoolean(gameKeys["reportQuery"]);
            }

            if (gameKeys.ContainsKey("isAppAdmn"))
            {
                Session.isAdmin = Convert.ToBoolean(gameKeys["isAppAdmn"]);
            }

            if (gameKeys.ContainsKey("maxLevel"))
            {
                int maxLevel = Convert.ToInt16(gameKeys["maxLevel"]);

                if (sm.GetMaxLevel()!= maxLevel)
                {
                    sm.SetMaxLevel(maxLevel);
                }
            }

            if (gameKeys.ContainsKey("alert"))
            {
                Messenger<string>.Broadcast("ShowWebAlert", gameKeys["alert"].ToString());
            }

            if (gameKeys.ContainsKey("showWeb"))
            {
                Session.showWeb = Convert.ToBoolean(gameKeys["showWeb"]);
            }

            if (gameKeys.ContainsKey("isDebug"))
            {
                Session.isDebug = Convert.ToBoolean(gameKeys["isDebug"]);
            }

            if (gameKeys.ContainsKey("isNewPlayer"))
            {
                Session.isNewPlayer = Convert.ToBoolean(gameKeys["isNewPlayer"]);
            }

            // Session.vary is emptied before it is rebuilt, and vary is read without a ContainsKey
            // check. If vary is missing, the lookup throws into the catch and Session.vary stays
            // empty.
            Session.vary = new Dictionary<string, Dictionary<string, string>>();

            // vary holds a JSON string that is parsed a second time. Each entry becomes a
            // string-to-string table: an array is keyed by position, and an object keeps its own
            // keys. Example: {"a":["x","y"],"b":{"k":1}} gives a = {0:x, 1:y} and b = {k:1}.
            Dictionary<string, object> viewDict = MiniJSON.Json.Deserialize(gameKeys["vary"].ToString()) as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> kvp in viewDict)
            {
                bool isArray = kvp.Value is List<object>;

                Dictionary<string, string> inner = new Dictionary<string, string>();
                if (isArray)
                {
                    int num_element = 0;
                    List<object> pairs = (List<object>)kvp.Value;
                    foreach (object innerValue in pairs)
                    {
                        inner.Add(num_element.ToString(), innerValue.ToString());
                        num_element = num_element + 1;
                    }

                }
                else
                {
                    Dictionary<string, object> pairs = (Dictionary<string, object>)kvp.Value;
                    foreach (KeyValuePair<string, object> innerkvp in pairs)
                    {
                        inner.Add(innerkvp.Key, innerkvp.Value.ToString());
                    }

                }

                Session.vary.Add(kvp.Key, inner);



            }

            // The deep-link lookup runs only inside the Facebook canvas, and only when the
            // reportQuery key has turned query reporting on.
            if (Session.isFBCanvas && Session.isQueryReporting)
            {
                StartCoroutine("getDeepLinkFromFB");
            }

        }

        catch(Exception e)
        {
            string trace = e.StackTrace.ToString();

            Logger(e.Message,1,"error",trace);
        }
    }

    /// <summary>
    /// Checks every 0.5 seconds until the Facebook SDK reports a login, then requests the deep link
    /// once.
    /// </summary>
    IEnumerator getDeepLinkFromFB()
    {
        while (!FB.IsLoggedIn)
        {
            yield return new WaitForSeconds(0.5f);
        }

        FB.GetDeepLink(DeepCallBack);
    }

    /// <summary>
    /// Logs the part of the deep link's query after its first ampersand as a query record, which
    /// Logger always sends. It grants a bonus life when the link carries a bonus parameter.
    /// Example: a query of ?a=1&amp;ref=x gives pos 4 and logs ref=x. A query without an ampersand
    /// is replaced by ref=unknown and, with pos -1, is logged whole.
    /// </summary>
    void DeepCallBack(FBResult response)
    {
        if (response.Text != null && response.Text!="<platform dependent>")
        {
            Uri webLink = new Uri(response.Text);
            string refNumStr = webLink.Query;
            int pos = refNumStr.IndexOf("&");

            if (pos == -1)
            {
                refNumStr = "ref=unknown";
            }

            // New players are logged at significance 1, others at 2.
            int significancy = (Session.isNewPlayer) ? 1 : 2;

            Session.communicationManager.Logger(string.Empty,significancy, "query", refNumStr.Substring(pos+1));

            Dictionary<string, string> parseResult = gameUtils.parseURLParams(refNumStr);
            if (parseResult.ContainsKey("bonus"))
            {
                addBonusLive(parseResult["bonus"]);

            }


        }


    }


    /// <summary>
    /// Grants one life only when the link's bonus id equals the id held in storage. It then clears
    /// the stored id, logs the grant, shows a note for 2 seconds and hides the web alert.
    /// </summary>
    void addBonusLive(string id)
    {
        StorageManager sm = StorageManager.GetInstance();

        string sid = sm.GetBonusId();

        App.log("addBonusLive function sid=" + sid+", id="+id);

        if (id == sid)
        {
            App.log("Inclrease live!");
            FinanceManager.IncreaseLivesNum();
            Session.communicationManager.Logger("====Player received the bonus life",2,"log",string.Empty);
            sm.ResetBonusId();
            Messenger<string, float>.Broadcast("ShowNote", App.text("got_a_bonus_live"), 2.0f);
            Messenger.Broadcast("HideWebAlert");

        }
    }

    /// <summary>
    /// Sends the last play date and the unlocked level; syncPlayedLevelsResponse applies the reply.
    /// </summary>
    private PostPackData sendSyncPlayedRequest()
    {


        SyncPlayedLevelesRequestData reqObj = new SyncPlayedLevelesRequestData()
        {
            lastPlayDate = sm.GetLastPlayDate(),
            unlockedLevel = sm.GetUnlockedLevel()
        };
        string jsonString = JsonMapper.ToJson(reqObj);

        return new PostPackData { actionId = "syncPlayedLevels", data = jsonString };
    }


    /// <summary>
    /// Joins the stored receipt JSON strings into one JSON array, base64-encodes it and wraps the
    /// result in double quotes so the payload is a JSON string. Example: receipts {a} and {b}
    /// become [{a},{b}] before encoding. Returns null when nothing is stored, and callers use that
    /// to skip the request.
    /// </summary>
    private PostPackData packUnibillReceipts()
    {
        List<string> str_receipts = StorageManager.GetInstance().GetUnibillReceipts();

        if (str_receipts.Count == 0)
        {
            return null;
        }

        string json = string.Empty;
        foreach (string itemJson in str_receipts)
        {
            if (json != string.Empty)
            {
                json = json + ",";
            }

            json = json + itemJson;
        }

        json = "[" + json + "]";

        json = "\""+gameUtils.Base64Encode(json)+"\"";

        return new PostPackData { actionId = "unibillReceipts", data = json };
    }

    /// <summary>
    /// Reports the locally stored passed-block count; the reply can only raise it.
    /// </summary>
    private PostPackData sendSyncPassedBlocks()
    {
        SyncPassedBlocks obj = new SyncPassedBlocks()
        {
            block = sm.GetPassedBlocks(),
        };

        string jsonString = JsonMapper.ToJson(obj);

        return new PostPackData { actionId = "syncPassedBlocks", data = jsonString };
    }

    /// <summary>
    /// Carries the same passed-block payload as sendSyncPassedBlocks but under the syncPassTime
    /// action, whose reply syncPassTimeResponse reads.
    /// </summary>
    private PostPackData sendSyncPassTime()
    {
        SyncPassedBlocks obj = new SyncPassedBlocks()
        {
            block = sm.GetPassedBlocks(),
        };

        string jsonString = JsonMapper.ToJson(obj);

        return new PostPackData { actionId = "syncPassTime", data = jsonString };
    }

    /// <summary>
    /// Builds the askForConfig request from the page URL query, the daily visit record, progress
    /// and device data.
    /// </summary>
    private PostPackData sendGameParamRequest()
    {
		
        Dictionary<string, string> reqDict = new Dictionary<string, string>();

        string absoluteUrl = Application.absoluteURL;

		string[] paramsUrl = absoluteUrl.Split('?');

		if (paramsUrl.Count() > 1) // Kongregate
		{
            // Any query on the page URL is parsed; when it carries the portal flag, the raw query
            // is logged as a query record.
            Dictionary<string, string> parseResult = gameUtils.parseURLParams(paramsUrl[1]);

            if (parseResult.ContainsKey("kongregate"))
            {
                Session.communicationManager.Logger(string.Empty, 3, "query", paramsUrl[1]);
            }

            // A non-guest portal user with both an id and a name becomes Session.uid, with k
            // prefixed (id 123 becomes k123), and the name becomes the first name. Storage keeps
            // them only when the stored uid is still "0".
            if (parseResult.ContainsKey("kongregate") && parseResult["kongregate"] == "true"
                && parseResult.ContainsKey("kongregate_user_id")
                && parseResult.ContainsKey("kongregate_username")
                && parseResult["kongregate_username"] != "Guest")
            {
                string name = parseResult["kongregate_username"];

                string uid = "k" + parseResult["kongregate_user_id"];

                reqDict.Add("kongregate", "kongregate");

                Session.uid = uid;

                Session.first_name = name;

                if (StorageManager.GetInstance().GetStoredUid() == "0")
                {
                    StorageManager.GetInstance().SetStoredUid(uid);
                    StorageManager.GetInstance().SetStoredName(name);
                }

            }

        }

        // MinValue means no visit has been recorded yet: the date is set to now, so the first run
        // reports no ldv. After that, ldv is sent and the date reset once at least one full day
        // has passed. Example: 30 hours since the last visit gives Days 1 and sends ldv; 20 hours
        // gives 0 and sends nothing.
        DateTime idate  = StorageManager.GetInstance().GetLastDailyVisit();
        if (idate == DateTime.MinValue)
        {
            StorageManager.GetInstance().SetLastDailyVisit(DateTime.UtcNow);
            idate = DateTime.UtcNow;
        }

        int days;
        int ecn;
        float screenSize;

        TimeSpan span = DateTime.UtcNow - idate;
        days = span.Days;

        if (days > 0)
        {
            StorageManager.GetInstance().SetLastDailyVisit(DateTime.UtcNow);
            idate = DateTime.UtcNow;
            reqDict.Add("ldv", idate.ToString());
        }


        reqDict.Add("level", sm.GetUnlockedLevel().ToString());

        // The stored code number and the date stored for it are sent together; setUpGameConfig
        // compares the reply against the same number.
        ecn = sm.GetEvalCodeNum();
        reqDict.Add("ecn", ecn.ToString());
        reqDict.Add("ecnd", sm.GetEvalCodeDate(ecn).ToString());

        reqDict.Add("iv", GLOBALS.interfaceVersion.ToString());
        

        // msize is added only when the screen size is positive.
        screenSize = gameUtils.MobileScreenSize();
        if (screenSize > 0)
        {
            reqDict.Add("msize", screenSize.ToString());
        }
        


        reqDict.Add("android", "yes");

        string jsonString = JsonMapper.ToJson(reqDict);

        return new PostPackData { actionId = "askForConfig", data = jsonString };

    }

    /// <summary>
    /// Sends the date stamped by the last syncLevelsConfig reply.
    /// </summary>
    private PostPackData sendSyncLevelsConfig()
    {
        DateTime lastLevelsUpdateDate = StorageManager.GetInstance().GetLastLevelsUpdateDate();

        SyncLevelesConfigData reqObj = new SyncLevelesConfigData()
        {
            lastLevelsUpdateDate = lastLevelsUpdateDate
        };
        string jsonString = JsonMapper.ToJson(reqObj);

        return new PostPackData { actionId = "syncLevelsConfig", data = jsonString };
    }

    /// <summary>
    /// Sends the stored loto time as plain number text, without JSON encoding.
    /// </summary>
    private PostPackData sendLotoTimeRequest()
    {

        return new PostPackData { actionId = "syncLT", data = StorageManager.GetInstance().GetLotoTime().ToString() };
    }

    /// <summary>
    /// Lists every friend uid as a JSON array.
    /// </summary>
    private PostPackData updateFriendsDataFromBackbone()
    {
        List<string> param = new List<string>();

        foreach (FriendsData fd in Session.friendsData)
        {
            param.Add(fd.uid);
        }

        string jsonString = JsonMapper.ToJson(param);

        return new PostPackData { actionId = "getFriendsData", data = jsonString };
    }

    //Back data from backbone
    private void receiveFriendsDataResponse(object fds)
    {
        // Updates unlocked level and last visit only for uids already in Session.friendsData;
        // other uids are ignored. last_visit must be a string that Convert.ToDateTime can parse
        // under the current culture.
        List<object> val = (List<object>)fds;
        foreach (Dictionary<string, object> row in val)
        {
            string uid = row["uid"].ToString();
            int unlockedLevel = Convert.ToInt16(row["unlockedLevel"]);
            DateTime last_visit = Convert.ToDateTime((string)row["last_visit"]);

			int fdIndex = Session.friendsData.FindIndex(fd2 => fd2.uid == uid);
			if (fdIndex >= 0)
			{
				Session.friendsData[fdIndex].unlockedLevel = unlockedLevel;
				Session.friendsData[fdIndex].last_visit = last_visit;
			}
        }
    }

    /// <summary>
    /// Asks for one level's friend scores without orBest; receiveLevelDataResponse handles the
    /// reply.
    /// </summary>
    public void SendRequestForLevelResult(int level)
    {
        PostPackData post = updateLevelResultsFromBackbone(level);

        Session.BackboneService.Send(
            post,
            backboneResponse);
    }

    public void SendExternalNoteButton(string type)
    {
        string json = "{\"type\":\"" + type + "\"}";
        PostPackData post = new PostPackData { actionId = "enButon", data = json };

        Session.BackboneService.Send(
            post,
            backboneResponse);
    }

    public void SendPushToken(string token)
    {
        string json = "{\"pt\":\"" + token + "\"}";
        PostPackData post = new PostPackData { actionId = "pushToken", data = json };

        Session.BackboneService.Send(
            post,
            backboneResponse);
    }

    public void SendGSMPushToken(string token)
    {
        string json = "{\"apt\":\"" + token + "\"}";
        PostPackData post = new PostPackData { actionId = "pushGSMToken", data = json };

        Session.BackboneService.Send(
            post,
            backboneResponse);
    }


    /// <summary>
    /// Writes a JSON object holding every friend uid, the level, and orBest set to yes when
    /// requested, for example {"uids":["a","b"],"level":5,"orBest":"yes"}.
    /// </summary>
    private PostPackData updateLevelResultsFromBackbone(int level, bool orBest = false)
    {
        StringBuilder stb = new StringBuilder();
        JsonWriter wr = new JsonWriter(stb);

        wr.WriteObjectStart();
        wr.WritePropertyName("uids");
        wr.WriteArrayStart();
        foreach (FriendsData fd in Session.friendsData)
        {
            wr.Write(fd.uid);
        }
        wr.WriteArrayEnd();
        wr.WritePropertyName("level");
        wr.Write(level);

        if (orBest)
        {
            wr.WritePropertyName("orBest");
            wr.Write("yes");
        }

        wr.WriteObjectEnd();

        return new PostPackData { actionId = "getLevelResults", data = stb.ToString() };
    }

    /// <summary>
    /// Clears the stored receipts only when the server answers with code 0; any other code, or no
    /// code, keeps them for the next send.
    /// </summary>
    private void receiveReceiptsResponse(object resp)
    {
        StorageManager sm = StorageManager.GetInstance();
        Dictionary<string, object> fd = (Dictionary<string, object>)resp;

        if (fd.ContainsKey("code"))
        {
            int remoteLevel = Convert.ToInt16(fd["code"].ToString());

            if (remoteLevel == 0)
            {
                sm.ResetUnibillReceipts();
            }

        }
    }

    /// <summary>
    /// Raises the unlocked level to the level in the reply, then rebuilds that level's leaderboard.
    /// Names come from Session.friendsData, so a uid not found there, such as the player's own,
    /// gets a null name. The new list replaces whatever was stored for that level.
    /// </summary>
    private void receiveLevelDataResponse(object lobj)
    {
        StorageManager sm = StorageManager.GetInstance();

        Dictionary<string, object> fd = (Dictionary<string, object>)lobj;
        int level = Convert.ToInt16(fd["level"].ToString());

        if (sm.GetUnlockedLevel() < level)
        {
            sm.SetUnlockedLevel(level);
        }

		List<object> records = (List<object>)fd["records"];
        List<LBEntry> lbEntryList = new List<LBEntry>();

		foreach (Dictionary<string, object> record in records)
		{
			string uid = record["uid"].ToString();
			int score = Convert.ToInt32(record["score"].ToString());

			string name = Session.friendsData.Where(friends => friends.uid == uid)
											.Select(friends => friends.first_name)
											.FirstOrDefault();

			LBEntry lbEnt = new LBEntry()
			{
				uid = uid,
				name = name,
				score = score
			};

			lbEntryList.Add(lbEnt);

		}

        Session.levelResultsData[level] = lbEntryList;

    }

    /// <summary>
    /// True once friendsDataUpdateInterval seconds have passed since the last update and the user
    /// is connected and logged in. Example: with a 60-second interval and 30 seconds elapsed, the
    /// difference is -30, so the result is false.
    /// </summary>
    private bool IsReadyToGetFriendsData()
    {
        bool overTimeIsOut = (DateTime.Now - Session.lastFriendsDataUpdateTime.AddSeconds(GLOBALS.friendsDataUpdateInterval)).TotalSeconds > 0;
        return overTimeIsOut && IsConnected() && Session.NetworkService.IsUserLoggedIn();
    }




    /// <summary>
    /// Queues the level. When the user is logged in, it sends every queued level plus this one,
    /// each with its stored score and stars, in one levelResultPack. Only a success reply clears
    /// the queue.
    /// </summary>
    private void onLevelCompleted(int levelNum, LevelResult currentLR)
    {
        StorageManager.GetInstance().AddToQueue(levelNum);

        if (Session.NetworkService.IsUserLoggedIn() && IsConnected())
        {
            List<int> unsendedLevels = sm.GetQueue().ToList();


            //My
            if (unsendedLevels.IndexOf(levelNum)<0)
            {
                // Makes sure the level just finished is sent even if the queue read back does not
                // contain it.
                unsendedLevels.Add(levelNum);
            }

            List<LevelResultData> rData = new List<LevelResultData>();

            foreach (int num in unsendedLevels)
            {
                LevelResult lr = sm.GetLevelResult(num);
                rData.Add(new LevelResultData()
                {
                    level = num,
                    score = lr.score,
                    stars = lr.stars
                });
            }

            Session.BackboneService.Send(
                PackLevelResult(rData),
                backboneResponse);

        }
        else
        {
            StorageManager.GetInstance().AddToQueue(levelNum);


        }
    }


    /// <summary>
    /// Packs every queued level with its stored score and stars; it is called only when the queue
    /// is non-empty.
    /// </summary>
    private PostPackData sendQueuedLevelResult()
    {
        List<int> unsendedLevels = sm.GetQueue().ToList();
        List<LevelResultData> rData = new List<LevelResultData>();

        foreach (int num in unsendedLevels)
        {
            LevelResult lr = sm.GetLevelResult(num);
            rData.Add(new LevelResultData()
            {
                level = num,
                score = lr.score,
                stars = lr.stars
            });
        }

        return PackLevelResult(rData);
    }

    /// <summary>
    /// A success key clears the whole queue; otherwise the queue stays for the next sync cycle.
    /// </summary>
    private void levelResultResponse(object jd)
    {
        Dictionary<string, object> obj = (Dictionary<string, object>)jd;


        if (obj.ContainsKey("success"))
        {
            App.log("success");
            StorageManager.GetInstance().ResetQueue();
        }
        else
        {
            App.log("leave result in queue");
        }
    }

    private PostPackData PackLevelResult(List<LevelResultData> levelResultData)
    {

        string json = JsonMapper.ToJson(levelResultData);
        return new PostPackData { actionId = "levelResultPack", data = json };

    }

    /// <summary>
    /// Sends a log record in three cases: its significance is within Session.logSignificance, it is
    /// an error within Session.errorlogSignificance, or its type is query. Example: with
    /// logSignificance 0 and errorlogSignificance 1, a log at 1 is dropped, while an error at 1 and
    /// a query at 3 are both sent. Double quotes in text become single quotes, and extra is
    /// base64-encoded, so both fit inside the quoted JSON fields.
    /// </summary>
    public void Logger(string text, int significancy=3, string type = "log", string extra="")
    {
        if (significancy <= Session.logSignificance || type == "query" || (type == "error" && significancy <= Session.errorlogSignificance))
        {
            text = text.Replace("\"", "'");
            extra = gameUtils.Base64Encode(extra);
            string json = "{\"extra\":\"" + extra + "\",\"type\":\"" + type + "\",\"text\": \"" + text + "\",\"s\":"+significancy+" }";
            Session.BackboneService.Send(
                new PostPackData { actionId = "logger", data = json },
                sendLogCallback);

        }

    }

    /// <summary>
    /// Logger replies are discarded and never reach backboneResponse.
    /// </summary>
    static private void sendLogCallback(string result)
    {
        return;
    }

    public static bool IsConnected()
    {
		return true;
    }

    /// <summary>
    /// True when the user is not connected or not logged in; only in that case does
    /// LevelConfDataUpdated send its requests.
    /// </summary>
    public static bool IsStandAlone()
    {
        return !(IsConnected() && Session.NetworkService.IsUserLoggedIn());
    }



}
