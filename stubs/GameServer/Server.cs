// Stand-in for the game's backend ("backbone") server: a loopback HTTP server answering the action packs of BackboneService.
// Wire: POST, form field "pack" (or a raw JSON body) = {"uid":"..","actions":[{"actionId":"..","data":"<JSON text>"}]};
// reply = a JSON object keyed by actionId, plus "externalNote" when one is pushed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public class Server
    {
        public string externalNoteFile;
        public double passWaitSeconds = 3 * 24 * 3600;
        public double lotoWaitSeconds = 24 * 3600;
        public int maxLevel = -1;
        public int bonusLevel = 0;
        public int logSignificance = 4; // the game's own log lines are of significance 1 to 4
        public string playersFile = Path.Combine(AppContext.BaseDirectory, "GameServer", "players.json");
        public string levelsFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "levels");
        // the canvas page's code that the game fills in (dynamic_part) on level begin and end and on the map
        public string pageCode = "document.getElementById('game_bottom').src = 'https://apps.facebook.com/linkfruits/bottom.php?dynamic_part';";
        public string vary = "{\"level_compl_img\":{\"level_complete\":\"https://apps.facebook.com/linkfruits/img/level_complete.png\"}}";

        class Player
        {
            public bool configured;
            public int unlockedLevel = 1;
            public int passedBlocks;
            public long lotoTime = -1;
            public DateTime lotoUsedAt;
            public DateTime lastVisit;
            public Dictionary<int, int[]> results = new Dictionary<int, int[]>();
            public Dictionary<int, DateTime> passWaitStart = new Dictionary<int, DateTime>();
            public JsonNode playerData;
        }

        readonly object gate = new object();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly List<string[]> received = new List<string[]>();
        readonly HashSet<string> notesSent = new HashSet<string>();
        readonly HashSet<string> bonusCodes = new HashSet<string>();
        HttpListener listener;
        Thread thread;

        public string Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            if (maxLevel < 0)
            {
                maxLevel = Directory.Exists(levelsFolder) ? Directory.GetFiles(levelsFolder, "level*.json").Length : 0;
            }
            // the players known before this run: the Facebook stand-in's app friends
            if (File.Exists(playersFile))
            {
                foreach (KeyValuePair<string, JsonNode> known in JsonNode.Parse(File.ReadAllText(playersFile)).AsObject())
                {
                    Player p = PlayerOf(known.Key);
                    p.lastVisit = DateTime.Parse((string)known.Value["lastVisit"], CultureInfo.InvariantCulture);
                    Act(p, known.Key, "levelResultPack", known.Value["levels"]);
                }
            }
            string url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            return url;
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        // The data texts received so far under this action id, in order.
        public List<string> Received(string actionId)
        {
            lock (gate)
            {
                return received.Where(r => r[1] == actionId).Select(r => r[2]).ToList();
            }
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string reply;
                    try
                    {
                        reply = Answer(PackOf(body));
                        ctx.Response.StatusCode = 200;
                    }
                    catch (Exception e)
                    {
                        reply = new JsonObject { ["error"] = e.Message }.ToJsonString();
                        ctx.Response.StatusCode = 400;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        static string PackOf(string body)
        {
            if (body.TrimStart().StartsWith("{"))
            {
                return body;
            }
            foreach (string pair in body.Split('&'))
            {
                if (pair.StartsWith("pack="))
                {
                    return Uri.UnescapeDataString(pair.Substring(5).Replace('+', ' '));
                }
            }
            throw new InvalidDataException("no pack in the request");
        }

        string Answer(string packText)
        {
            JsonObject pack = JsonNode.Parse(packText).AsObject();
            string uid = (string)pack["uid"] ?? "";
            JsonObject reply = new JsonObject();
            bool readsNotes = false;
            lock (gate)
            {
                Player p = PlayerOf(uid);
                foreach (JsonNode action in pack["actions"].AsArray())
                {
                    string id = (string)action["actionId"];
                    JsonNode raw = action["data"];
                    string text = raw is JsonValue && raw.GetValueKind() == JsonValueKind.String ? (string)raw : raw?.ToJsonString();
                    received.Add(new[] { uid, id, text });
                    try
                    {
                        reply[id] = Act(p, uid, id, Parse(text));
                    }
                    catch (Exception e)
                    {
                        reply[id] = new JsonObject { ["error"] = e.Message };
                    }
                    readsNotes |= id != "logger" && id != "levelLog" && id != "bonusLife";
                }
                p.lastVisit = DateTime.UtcNow;
                if (readsNotes && externalNoteFile != null && File.Exists(externalNoteFile))
                {
                    string note = File.ReadAllText(externalNoteFile);
                    if (notesSent.Add(note))
                    {
                        reply["externalNote"] = JsonNode.Parse(note);
                    }
                }
            }
            return reply.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        Player PlayerOf(string uid)
        {
            Player p;
            if (!players.TryGetValue(uid, out p))
            {
                p = players[uid] = new Player();
            }
            return p;
        }

        static JsonNode Parse(string text)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (Exception)
            {
                return JsonValue.Create(text);
            }
        }

        static int Int(JsonNode n)
        {
            return int.Parse(n.ToString());
        }

        static JsonObject Success()
        {
            return new JsonObject { ["success"] = true };
        }

        JsonNode Act(Player p, string uid, string id, JsonNode data)
        {
            switch (id)
            {
                case "replacePlayer":
                    // the device's data belongs to its stored uid; the asking uid gets its own record (or adopts a guest's data)
                    string owner = data["uid"]?.ToString() ?? "";
                    bool guest = owner == "" || owner == "0";
                    if (!guest)
                    {
                        PlayerOf(owner).playerData = data.DeepClone();
                        Act(PlayerOf(owner), owner, "levelResultPack", data["levels"] ?? new JsonArray());
                    }
                    if (p.playerData == null)
                    {
                        p.playerData = guest ? data.DeepClone() : new JsonObject();
                        p.playerData["uid"] = uid;
                        Act(p, uid, "levelResultPack", p.playerData["levels"] ?? new JsonArray());
                    }
                    return p.playerData.DeepClone();

                case "askForConfig":
                    p.unlockedLevel = Math.Max(p.unlockedLevel, Int(data["level"]));
                    string code = Guid.NewGuid().ToString("N").Substring(0, 12);
                    bonusCodes.Add(code);
                    JsonObject config = new JsonObject
                    {
                        ["vary"] = vary,
                        ["lbd"] = code,
                        ["blevel"] = bonusLevel,
                        ["log"] = logSignificance,
                        ["errorlog"] = logSignificance,
                        ["logLevelResult"] = true,
                        ["isNewPlayer"] = !p.configured,
                        ["showWeb"] = true,
                        ["reportQuery"] = true,
                        ["ecn"] = 0,
                        ["evalCode"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(pageCode))
                    };
                    if (maxLevel > 0)
                    {
                        config["maxLevel"] = maxLevel;
                    }
                    p.configured = true;
                    return config;

                case "syncLevelsConfig":
                    // the level files written since the client's last update
                    DateTime since = DateTime.Parse((string)data["lastLevelsUpdateDate"], CultureInfo.InvariantCulture);
                    JsonArray rows = new JsonArray();
                    foreach (string file in Directory.Exists(levelsFolder) ? Directory.GetFiles(levelsFolder, "level*.json") : new string[0])
                    {
                        if (File.GetLastWriteTimeUtc(file) > since)
                        {
                            rows.Add(new JsonObject { ["level"] = int.Parse(Path.GetFileNameWithoutExtension(file).Substring(5)), ["meta"] = File.ReadAllText(file) });
                        }
                    }
                    return rows;

                case "syncPlayedLevels":
                    p.unlockedLevel = Math.Max(p.unlockedLevel, Int(data["unlockedLevel"]));
                    return new JsonArray(p.results.Select(r => (JsonNode)new JsonObject { ["level"] = r.Key, ["score"] = r.Value[0], ["stars"] = r.Value[1] }).ToArray());

                case "syncPassedBlocks":
                    p.passedBlocks = Math.Max(p.passedBlocks, Int(data["block"]));
                    return new JsonObject { ["block"] = p.passedBlocks };

                case "syncPassTime":
                    int block = Int(data["block"]);
                    if (!p.passWaitStart.ContainsKey(block))
                    {
                        p.passWaitStart[block] = DateTime.UtcNow;
                    }
                    double left = block < p.passedBlocks ? 0 : passWaitSeconds - (DateTime.UtcNow - p.passWaitStart[block]).TotalSeconds;
                    int seconds = (int)Math.Ceiling(Math.Max(0, left));
                    if (seconds == 0)
                    {
                        p.passedBlocks = Math.Max(p.passedBlocks, block + 1);
                    }
                    return new JsonObject { ["ped"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(seconds.ToString())) };

                case "syncLT":
                    p.lotoTime = long.Parse(data.ToString());
                    // the free ticket comes back a day after it was used
                    if (p.lotoTime == -1 || p.lotoUsedAt == default)
                        p.lotoUsedAt = p.lotoTime == -1 ? default : DateTime.UtcNow;
                    else if ((DateTime.UtcNow - p.lotoUsedAt).TotalSeconds >= lotoWaitSeconds)
                    {
                        p.lotoTime = -1;
                        p.lotoUsedAt = default;
                    }
                    return new JsonObject { ["code"] = p.lotoTime };

                case "getFriendsData":
                    JsonArray friends = new JsonArray();
                    foreach (JsonNode f in data.AsArray())
                    {
                        Player fp;
                        if ((string)f != uid && players.TryGetValue((string)f, out fp))
                        {
                            friends.Add(new JsonObject { ["uid"] = (string)f, ["unlockedLevel"] = fp.unlockedLevel, ["last_visit"] = fp.lastVisit.ToString("s") });
                        }
                    }
                    return friends;

                case "getLevelResults":
                    int level = Int(data["level"]);
                    if ((string)data["orBest"] == "yes")
                    {
                        level = Math.Max(level, p.unlockedLevel);
                    }
                    JsonArray records = new JsonArray();
                    foreach (JsonNode f in data["uids"].AsArray())
                    {
                        Player fp;
                        if ((string)f != uid && players.TryGetValue((string)f, out fp) && fp.results.ContainsKey(level))
                        {
                            records.Add(new JsonObject { ["uid"] = (string)f, ["score"] = fp.results[level][0] });
                        }
                    }
                    return new JsonObject { ["level"] = level, ["records"] = records };

                case "levelResultPack":
                    foreach (JsonNode r in data.AsArray())
                    {
                        int lv = Int(r["level"]);
                        int[] best;
                        if (!p.results.TryGetValue(lv, out best))
                        {
                            best = p.results[lv] = new int[2];
                        }
                        best[0] = Math.Max(best[0], Int(r["score"]));
                        best[1] = Math.Max(best[1], Int(r["stars"]));
                        p.unlockedLevel = Math.Max(p.unlockedLevel, lv + 1);
                    }
                    return Success();

                case "unibillReceipts":
                    JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)data))).AsArray();
                    return new JsonObject { ["code"] = 0 };

                case "bonusLife":
                    if (bonusCodes.Remove((string)data["code"] ?? ""))
                    {
                        return Success();
                    }
                    return new JsonObject { ["error"] = "unknown bonus code" };

                case "levelLog":
                case "logger":
                case "enButon":
                case "pushToken":
                case "pushGSMToken":
                    return Success();
            }
            return new JsonObject { ["error"] = "unknown action " + id };
        }
    }
}
