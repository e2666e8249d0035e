/*
 * Process-wide state of the current session: the player, flags, scene names, network services made
 * on first use, friend and leaderboard data, config sent by the server and the tips shown per
 * level. All fields are static, so every scene shares one copy, and values live until the process
 * ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Session
{
    public static string uid = "0"; // a guest, as the stored uid and the leaderboard name one
    public static string first_name = string.Empty;

    public static bool isGameBusy;
    public static bool isAdmin;
    public static bool amazonAllow;
    public static bool isSendLevelLog;
    public static bool isInitialRequestSent;
    public static bool isQueryReporting;
    public static bool showWeb;
    public static bool isDebug;
    public static bool isNewPlayer;
    public static bool isFBCanvas;

    /// <summary>
    /// The names Player.Start registers the scene builders under.
    /// </summary>
    public static string mapSceneName = "map";
    public static string levelSceneName = "level";

    public static CommunicationManager communicationManager;

    private static INetworkService networkService;
    private static BackboneService backboneService;

    // created and started once, on first use
    public static INetworkService NetworkService
    {
        get
        {
            // GLOBALS.supportFB is read only at first access, so changing it later does not swap
            // the service.
            if (networkService == null)
            {
                if (GLOBALS.supportFB)
                {
                    networkService = new FBService();
                }
                else
                {
                    networkService = new DummyService();
                }
                // StartService runs once, right after the service is created.
                networkService.StartService();
            }
            return networkService;
        }
    }

    public static BackboneService BackboneService
    {
        get
        {
            // Created on first use; unlike NetworkService, nothing is started here.
            if (backboneService == null)
            {
                backboneService = new BackboneService();
            }
            return backboneService;
        }
    }

    public static List<FriendsData> friendsData = new List<FriendsData>();
    public static List<FriendsData> AllFriendsData = new List<FriendsData>();
    public static List<RequestItem> requestsData = new List<RequestItem>();
    /// <summary>
    /// Keyed by uid; StepPointManager sets the player's own photo only once it is here.
    /// </summary>
    public static Dictionary<string, Sprite> profilePic = new Dictionary<string, Sprite>();
    public static Dictionary<int, List<LBEntry>> levelResultsData = new Dictionary<int, List<LBEntry>>();
    public static DateTime lastFriendsDataUpdateTime = DateTime.MinValue;

    // server config (askForConfig)
    public static Dictionary<string, Dictionary<string, string>> vary = new Dictionary<string, Dictionary<string, string>>();
    public static string bonusCode = string.Empty;
    public static int bonusLevel = -1;
    public static int logSignificance = 0;
    public static int errorlogSignificance = 0;

    // seconds left until the pass to the next block (-1: not known yet)
    public static int secondsToPass = -1;

    // level -> ids of the HelpMeta tips shown when it starts, in this order
    public static Dictionary<int, List<string>> tips = new Dictionary<int, List<string>>()
    {
        { 1, new List<string> { "three_in_row" } },
        { 3, new List<string> { "makeAstar", "starExplorure" } },
        { 5, new List<string> { "makeAcrack", "crackPower" } },
        { 7, new List<string> { "makeAsun", "sunPower" } },
    };
}
