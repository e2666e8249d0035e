/*
 * Keeps the player's progress, lives, lottery state, friends and settings in PlayerPrefs through
 * one lazily created instance. Every write is saved at once. Dates are stored as round-trip
 * strings and read back as DateTime.MinValue when missing, and lists are stored as JSON arrays of
 * strings. packPlayerData turns the player's state into a JSON object; uppackPlayerData wipes
 * storage through removeAllPlayerStorage, which keeps device settings and downloaded level JSON,
 * then writes back the keys present in the data.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

public class StorageManager
{
    private static StorageManager instance;

    public static StorageManager GetInstance()
    {
        if (instance == null)
        {
            instance = new StorageManager();
        }
        return instance;
    }

    //--- levels

    public int GetUnlockedLevel()
    {
        // A new player starts with level 1 unlocked.
        return PlayerPrefs.GetInt("unlockedLevel", 1);
    }

    public void SetUnlockedLevel(int level)
    {
        setInt("unlockedLevel", level);
    }

    public int GetMaxLevel()
    {
        // int.MaxValue when no maximum is stored; removeAllPlayerStorage checks HasKey for that
        // reason.
        return PlayerPrefs.GetInt("maxLevel", int.MaxValue);
    }

    public void SetMaxLevel(int level)
    {
        setInt("maxLevel", level);
    }

    public int GetPassedBlocks()
    {
        return PlayerPrefs.GetInt("passedBlocks", 0);
    }

    public void SetPassedBlocks(int block)
    {
        setInt("passedBlocks", block);
    }

    public int GetBlockStarsNum(int block)
    {
        int stars = 0;
        // A block spans 20 levels: block 0 sums levels 1 to 20, and block 2 sums levels 41 to 60.
        for (int level = block * 20 + 1; level <= block * 20 + 20; level++)
        {
            stars += GetLevelResult(level).stars;
        }
        return stars;
    }

    public LevelResult GetLevelResult(int level)
    {
        // Missing keys read as a score and stars of 0.
        return new LevelResult()
        {
            score = PlayerPrefs.GetInt("level_" + level + "_score", 0),
            stars = PlayerPrefs.GetInt("level_" + level + "_stars", 0)
        };
    }

    /// <summary>
    /// Score and stars keep their best values separately: stored 500 with 2 stars plus a result of
    /// 400 with 3 stars leaves 500 with 3 stars.
    /// </summary>
    public void UpdateLevelResult(int level, LevelResult result)
    {
        LevelResult stored = GetLevelResult(level);
        if (result.score > stored.score)
        {
            setInt("level_" + level + "_score", result.score);
        }
        if (result.stars > stored.stars)
        {
            setInt("level_" + level + "_stars", result.stars);
        }
    }

    public List<int> GetQueue()
    {
        // Levels are stored as strings and parsed back here.
        return getList("queue").Select(s => int.Parse(s)).ToList();
    }

    public void AddToQueue(int level)
    {
        List<string> queue = getList("queue");
        // Compared as strings, so a level already queued is not added twice.
        if (!queue.Contains(level.ToString()))
        {
            queue.Add(level.ToString());
            setList("queue", queue);
        }
    }

    public void ResetQueue()
    {
        deleteKey("queue");
    }

    public string GetLevelJson(int level)
    {
        return PlayerPrefs.GetString("levelJson_" + level, string.Empty);
    }

    public void SetLevelJson(int level, string json)
    {
        setString("levelJson_" + level, json);
    }

    public void SetLevelStartDate(DateTime date)
    {
        setDate("levelStartDate", date);
    }

    public void ResetLevelStartDate()
    {
        deleteKey("levelStartDate");
    }

    //--- player

    public string GetStoredUid()
    {
        // "0" when no uid is stored.
        return PlayerPrefs.GetString("uid", "0");
    }

    public void SetStoredUid(string uid)
    {
        setString("uid", uid);
    }

    public void SetStoredName(string name)
    {
        setString("name", name);
    }

    public DateTime GetLastPlayDate()
    {
        return getDate("lastPlayDate");
    }

    public void SetLastPlayDate(DateTime date)
    {
        setDate("lastPlayDate", date);
    }

    public DateTime GetLastLevelsUpdateDate()
    {
        return getDate("lastLevelsUpdateDate");
    }

    public void SetLastLevelsUpdateDate(DateTime date)
    {
        setDate("lastLevelsUpdateDate", date);
    }

    public DateTime GetLastDailyVisit()
    {
        return getDate("lastDailyVisit");
    }

    public void SetLastDailyVisit(DateTime date)
    {
        setDate("lastDailyVisit", date);
    }

    //--- lives, power-ups, lottery (FinanceManager keeps the rules)

    public int GetLivesNum()
    {
        // A new player starts with FinanceManager.maxLivesNum lives.
        return PlayerPrefs.GetInt("lives", FinanceManager.maxLivesNum);
    }

    public void SetLivesNum(int num)
    {
        setInt("lives", num);
    }

    public DateTime GetLivesDate()
    {
        return getDate("livesDate");
    }

    public void SetLivesDate(DateTime date)
    {
        setDate("livesDate", date);
    }

    public int GetPowerupNum(string id)
    {
        return PlayerPrefs.GetInt("powerup_" + id, 0);
    }

    public void SetPowerupNum(string id, int num)
    {
        setInt("powerup_" + id, num);
    }

    public int GetLotoTime()
    {
        // -1 when no lottery time has been stored.
        return PlayerPrefs.GetInt("lotoTime", -1);
    }

    public void SetLotoTime(int code)
    {
        setInt("lotoTime", code);
    }

    public int GetLotoTicketNum()
    {
        return PlayerPrefs.GetInt("lotoTickets", 0);
    }

    public void SetLotoTicketNum(int num)
    {
        setInt("lotoTickets", num);
    }

    //--- pass

    public List<string> GetPassHelpers()
    {
        return getList("passHelpers");
    }

    public void AddPassHelper(string uid)
    {
        List<string> helpers = getList("passHelpers");
        helpers.Add(uid);
        setList("passHelpers", helpers);
    }

    public void ResetPassHelpers()
    {
        deleteKey("passHelpers");
    }

    //--- friends

    public DateTime GetHeartSendDateForUid(string uid)
    {
        return getDate("heartSendDate_" + uid);
    }

    public void SetHeartSendDateForUid(string uid, DateTime date)
    {
        setDate("heartSendDate_" + uid, date);
    }

    public int GetSendingHeartToNewLimit()
    {
        return PlayerPrefs.GetInt("sendingHeartToNewLimit", 0);
    }

    public void SetSendingHeartToNewLimit(int limit)
    {
        setInt("sendingHeartToNewLimit", limit);
    }

    public DateTime GetSendingLiveDate()
    {
        return getDate("sendingLiveDate");
    }

    public void SetSendingLiveDate(DateTime date)
    {
        setDate("sendingLiveDate", date);
    }

    public void AddInvitable(string uid)
    {
        List<string> invited = getList("invited");
        // Each uid is added once; after that IsAllowToInvite returns false for it.
        if (!invited.Contains(uid))
        {
            invited.Add(uid);
            setList("invited", invited);
        }
    }

    public bool IsAllowToInvite(string uid)
    {
        return !getList("invited").Contains(uid);
    }

    //--- bonus life, eval code, external values

    public void SetBonusId(string id)
    {
        setString("bonusId", id);
    }

    public string GetBonusId()
    {
        return PlayerPrefs.GetString("bonusId", string.Empty);
    }

    public void ResetBonusId()
    {
        deleteKey("bonusId");
    }

    /// <summary>
    /// Slot 0 is the only slot removeAllPlayerStorage keeps.
    /// </summary>
    public int GetEvalCodeNum(int slot = 0)
    {
        return PlayerPrefs.GetInt("evalCodeNum_" + slot, 0);
    }

    public void SetEvalCodeNum(int slot, int num)
    {
        setInt("evalCodeNum_" + slot, num);
    }

    public string GetEvalCode(int slot)
    {
        return PlayerPrefs.GetString("evalCode_" + slot, string.Empty);
    }

    public void SetEvalCode(string code, int slot)
    {
        setString("evalCode_" + slot, code);
    }

    public DateTime GetEvalCodeDate(int slot)
    {
        return getDate("evalCodeDate_" + slot);
    }

    public void SetEvalCodeDate(DateTime date, int slot)
    {
        setDate("evalCodeDate_" + slot, date);
    }

    /// <summary>
    /// The ext methods use the caller's key as it is, with no prefix.
    /// </summary>
    public void extSetStringVal(string name, string val)
    {
        setString(name, val);
    }

    public void extSetIntVal(string name, int val)
    {
        setInt(name, val);
    }

    public void extResetStringVal(string name)
    {
        deleteKey(name);
    }

    public void extResetIntVal(string name)
    {
        // Deleting the key serves both string and int values.
        deleteKey(name);
    }

    //--- switches, receipts

    public bool IsRecordEnabled()
    {
        // Recording defaults to on, and sound to not off.
        return PlayerPrefs.GetInt("recordEnabled", 1) == 1;
    }

    public void SetRecordEnabled(bool enabled)
    {
        setInt("recordEnabled", enabled ? 1 : 0);
    }

    public bool IsSoundOff()
    {
        return PlayerPrefs.GetInt("soundOff", 0) == 1;
    }

    public void SetSoundOff(bool off)
    {
        setInt("soundOff", off ? 1 : 0);
    }

    public List<string> GetUnibillReceipts()
    {
        return getList("unibillReceipts");
    }

    public void AddUnibillReceipt(string receipt)
    {
        List<string> receipts = getList("unibillReceipts");
        receipts.Add(receipt);
        setList("unibillReceipts", receipts);
    }

    public void ResetUnibillReceipts()
    {
        deleteKey("unibillReceipts");
    }

    //--- whole player

    public string packPlayerData()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("uid", GetStoredUid());
        data.Add("name", PlayerPrefs.GetString("name", string.Empty));
        data.Add("unlockedLevel", GetUnlockedLevel());
        data.Add("passedBlocks", GetPassedBlocks());
        data.Add("lives", GetLivesNum());
        // The raw stored string is copied, so the date's format passes through unchanged.
        data.Add("livesDate", PlayerPrefs.GetString("livesDate", string.Empty));
        data.Add("lotoTime", GetLotoTime());
        data.Add("lotoTickets", GetLotoTicketNum());

        List<object> levels = new List<object>();
        // Only unlocked levels with a nonzero score or stars go in.
        for (int level = 1; level <= GetUnlockedLevel(); level++)
        {
            LevelResult lr = GetLevelResult(level);
            if (lr.score > 0 || lr.stars > 0)
            {
                levels.Add(new Dictionary<string, object>() { { "level", level }, { "score", lr.score }, { "stars", lr.stars } });
            }
        }
        data.Add("levels", levels);

        Dictionary<string, object> powerups = new Dictionary<string, object>();
        // One count per id in GLOBALS.powerupMeta.
        foreach (string id in GLOBALS.powerupMeta.Keys)
        {
            powerups.Add(id, GetPowerupNum(id));
        }
        data.Add("powerups", powerups);

        return MiniJSON.Json.Serialize(data);
    }

    public void uppackPlayerData(Dictionary<string, object> data)
    {
        // Wiped first, so anything the data lacks falls back to the getters' defaults.
        removeAllPlayerStorage();

        // Falls back to Session.uid when the data has no uid.
        SetStoredUid(data.ContainsKey("uid") ? data["uid"].ToString() : Session.uid);
        if (data.ContainsKey("name"))
        {
            SetStoredName(data["name"].ToString());
        }
        if (data.ContainsKey("unlockedLevel"))
        {
            SetUnlockedLevel(Convert.ToInt32(data["unlockedLevel"]));
        }
        if (data.ContainsKey("passedBlocks"))
        {
            SetPassedBlocks(Convert.ToInt32(data["passedBlocks"]));
        }
        if (data.ContainsKey("lives"))
        {
            SetLivesNum(Convert.ToInt32(data["lives"]));
            // The date string is copied raw; when it is missing or empty, getDate yields MinValue
            // and the lives date is set to now.
            setString("livesDate", data.ContainsKey("livesDate") ? data["livesDate"].ToString() : string.Empty);
            if (GetLivesDate() == DateTime.MinValue)
            {
                SetLivesDate(DateTime.UtcNow);
            }
        }
        if (data.ContainsKey("lotoTime"))
        {
            SetLotoTime(Convert.ToInt32(data["lotoTime"]));
        }
        if (data.ContainsKey("lotoTickets"))
        {
            SetLotoTicketNum(Convert.ToInt32(data["lotoTickets"]));
        }
        if (data.ContainsKey("levels"))
        {
            // Convert.ToInt32 accepts the long or double values the JSON parser gives for numbers.
            foreach (Dictionary<string, object> row in (List<object>)data["levels"])
            {
                // After the wipe every stored result is 0, so each nonzero score and star count is
                // written.
                UpdateLevelResult(Convert.ToInt32(row["level"]), new LevelResult()
                {
                    score = Convert.ToInt32(row["score"]),
                    stars = Convert.ToInt32(row["stars"])
                });
            }
        }
        if (data.ContainsKey("powerups"))
        {
            foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)data["powerups"])
            {
                SetPowerupNum(kvp.Key, Convert.ToInt32(kvp.Value));
            }
        }
    }

    public void removeAllPlayerStorage()
    {
        // the settings of the device and its page, and the server's levels, are not the player's
        bool soundOff = IsSoundOff();
        string evalCode = GetEvalCode(0);
        int maxLevel = GetMaxLevel();
        DateTime levelsDate = GetLastLevelsUpdateDate();
        List<string> levels = new List<string>();
        // Runs only when maxLevel is stored; with 40 stored, the JSON of levels 1 to 40 is kept.
        for (int level = 1; level <= maxLevel && PlayerPrefs.HasKey("maxLevel"); level++)
        {
            levels.Add(GetLevelJson(level));
        }
        // Erases every key, the uid and lives included.
        PlayerPrefs.DeleteAll();
        SetSoundOff(soundOff);
        SetEvalCode(evalCode, 0);
        SetLastLevelsUpdateDate(levelsDate);
        // The level JSON goes back under the same level numbers.
        for (int level = 1; level <= levels.Count; level++)
        {
            SetLevelJson(level, levels[level - 1]);
        }
        // maxLevel is written back only when it was stored before.
        if (levels.Count > 0)
        {
            SetMaxLevel(maxLevel);
        }
    }

    //--- PlayerPrefs helpers

    private void setInt(string key, int val)
    {
        // Saving on each write keeps the stored values current without a separate save step.
        PlayerPrefs.SetInt(key, val);
        PlayerPrefs.Save();
    }

    private void setString(string key, string val)
    {
        PlayerPrefs.SetString(key, val);
        PlayerPrefs.Save();
    }

    private void deleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    private DateTime getDate(string key)
    {
        // An empty or missing value reads as DateTime.MinValue.
        string val = PlayerPrefs.GetString(key, string.Empty);
        if (val == string.Empty)
        {
            return DateTime.MinValue;
        }
        // RoundtripKind keeps the stored Kind, so a UTC date reads back as UTC.
        return DateTime.Parse(val, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    private void setDate(string key, DateTime date)
    {
        // The "o" format keeps the Kind and full precision for getDate.
        setString(key, date.ToString("o", CultureInfo.InvariantCulture));
    }

    private List<string> getList(string key)
    {
        // A missing key parses as "[]", an empty list; items are turned back into strings.
        List<object> items = (List<object>)MiniJSON.Json.Deserialize(PlayerPrefs.GetString(key, "[]"));
        return items.Select(o => o.ToString()).ToList();
    }

    private void setList(string key, List<string> items)
    {
        setString(key, MiniJSON.Json.Serialize(items));
    }
}
