/*
 * Game-wide settings as plain static fields: platform switches, server and picture URLs, social
 * and store ids, design resolutions, intervals in seconds, star thresholds for passing between
 * blocks and the power-up catalogue. Player.Start overwrites IsMobileScreen and both URLs at
 * startup, so the values here are only defaults for the console run.
 */
using System.Collections.Generic;

public static class GLOBALS
{
    public static bool IsMobileScreen = true;
    public static bool supportFB = true;
    public static bool supportPayment = true;
    public static bool loginOnFBImplicitly = true;
    public static bool existingFBUserAutoLogin = true;
    public static bool TEST_MODE = false;

    // the game's server (BackboneService posts here)
    public static string backboneURL = "http://127.0.0.1:8080/";

    // where profile pictures are asked for (FBUtil.GetPictureURL)
    public static string fbPictureURL = "https://graph.facebook.com/";

    // Facebook open graph objects sent and asked for in requests
    public static string LifeId = "100000000000201";
    public static string PassId = "100000000000202";

    public static string iosBundlePrefix = "com.linkfruits.";
    public static string googleBundlePrefix = "com.linkfruits.";
    public static string winBundlePrefix = "com.linkfruits.";
    public static string ituneURL = "https://itunes.apple.com/app/id000000000";
    public static string amazonLeaderboardStarsID = "stars";
    public static int interfaceVersion = 1;

    // design resolutions: pixels per world unit * world size (PixelPerfect)
    public static int screenWidth = 702;
    /// <summary>
    /// The landscape and portrait design sizes, read by PixelPerfect.
    /// </summary>
    public static int screenHeight = 540;
    public static float mobileScreenWidth = 400f;
    public static float mobileScreenHeight = 600f;
    public static float screenScaleFactor = 1f;
    public static float cameraPositionYOffset = 0f;

    // seconds
    public static float liveRestoreInterval = 1800f;
    /// <summary>
    /// 300 s is five minutes. With liveRestoreInterval at 1800, one life comes back each half hour,
    /// so five come back from empty in 2.5 hours.
    /// </summary>
    public static int friendsDataUpdateInterval = 300;
    public static float sendLotoUpdateInterval = 600f;
    public static float requestInterval = 60f;
    /// <summary>
    /// 86400 seconds is one day.
    /// </summary>
    public static int sendingLiveInterval = 86400;
    public static int sendHeartInterval = 86400;

    public static int levelForHideInviteOnLeaderboard = 20;

    // stars (of 60 in a block of 20 levels) for the three barrels of the pass from block (key) to the next
    public static Dictionary<int, List<int>> episodeStars = new Dictionary<int, List<int>>()
    {
        { 0, new List<int> { 15, 25, 35 } },
        { 1, new List<int> { 20, 30, 40 } },
    };
    /// <summary>
    /// Blocks without an entry above use these thresholds; e.g. block 5 needs 25, 35 and 45 stars.
    /// </summary>
    public static List<int> episodeStarsDefault = new List<int> { 25, 35, 45 };

    /// <summary>
    /// Keyed by powerupId; the level scene builds its power-up buttons and icons by enumerating
    /// these keys, and FinanceManager checks unlockLevel against the unlocked level. Only ax and
    /// gibrid have an instruction bundle.
    /// </summary>
    public static Dictionary<string, PowerupMeta> powerupMeta = new Dictionary<string, PowerupMeta>()
    {
        { "shuffle", new PowerupMeta { powerupId = "shuffle", name = "Shuffle", desc_bundle = "power_shuffle_desc", type = "box", unlockLevel = 3 } },
        { "moveextend", new PowerupMeta { powerupId = "moveextend", name = "Extra Moves", desc_bundle = "power_moveextend_desc", type = "box", unlockLevel = 4 } },
        { "ax", new PowerupMeta { powerupId = "ax", name = "Axe", desc_bundle = "power_ax_desc", instruction_bundle = "power_ax_instruction", type = "gem", unlockLevel = 5 } },
        { "gibrid", new PowerupMeta { powerupId = "gibrid", name = "Hybrid Fruit", desc_bundle = "power_gibrid_desc", instruction_bundle = "power_gibrid_instruction", type = "gem", unlockLevel = 6 } },
        { "solution", new PowerupMeta { powerupId = "solution", name = "Antifungal Solution", desc_bundle = "power_solution_desc", type = "box", unlockLevel = 7 } },
        { "bombextend", new PowerupMeta { powerupId = "bombextend", name = "Bomb Delay", desc_bundle = "power_bombextend_desc", type = "box", unlockLevel = 8 } },
    };
}
