/*
 * Runs one level of a match-and-chain puzzle: it loads the level's JSON into gems, items, targets
 * and limits, counts moves and score, and decides between winning and running out of moves. Most
 * flow is driven by Messenger events. MoveStarted and MoveEnded bracket each player move, and
 * ExplodeObject and GemStageChanged update the score and targets between them. Static fields keep
 * the level number, score, stars and targets across scene reloads, so StartNewLevel must reset
 * them before a scene loads. Coroutines handle the timing: the limit watcher, post-move effects,
 * the settle check on the last move and the win sequence that turns leftover moves into score.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Holoville.HOTween;


public class LevelManager: PopulationManager
{
    
    /// <summary>
    /// Overlay object moved onto the gem chosen by gemPowerUp while that gem is being turned into a
    /// powered gem, and hidden again afterwards.
    /// </summary>
    public GameObject powerInjector;
    /// <summary>
    /// Prefab created once per leftover move during winProcess; gemWinPowerUp flies each copy from
    /// a fixed point to a gem and then destroys it.
    /// </summary>
    public GameObject winPowerInjectorPrefab;
    /// <summary>
    /// Overlay shared by createSuperBall and createRoseBall; it is shown while it tracks the chosen
    /// gem and hidden when the stage is set.
    /// </summary>
    public GameObject superPowerInjector;
    /// <summary>
    /// Shown from Start until PlayStarted arrives, and again 1.2 seconds after a give-up.
    /// </summary>
    public GameObject bowlShild;
    public GameObject coverPrefab;
    /// <summary>
    /// Spawned at each bomb whose counter is below 1 when the player gives up through BombGiveUp.
    /// </summary>
    public GameObject bombExplosurePrefab;
    
    // common class vars
    public static bool isPlayingActive;
    /// <summary>
    /// Filled by initPowerups with every key of GLOBALS.powerupMeta, whatever the level JSON
    /// contains.
    /// </summary>
    public static List<string> powerups = new List<string>();
    
    // this game vars 
    static int currentLevel = 117;
    /// <summary>
    /// Static, so a level JSON without a "moves" key starts with whatever this holds from the
    /// previous level.
    /// </summary>
    static int moveLeft = 30;
    /// <summary>
    /// Set to the moves left at the moment the win starts; onTotalChainSize multiplies it into the
    /// bonus values.
    /// </summary>
    static int extraMoves;
    static int totalMovesCounter;
    static int currentScore;
    /// <summary>
    /// Copied from currentScore at the end of winProcess, before levelCompleted may replace
    /// currentScore with winCorrection, and sent as "pscore" in the level log.
    /// </summary>
    static int pureScore; // this is score without counter
    static int stars;
    /// <summary>
    /// Counts "moves" power-ups bought during this level and is reported through
    /// GetLevelProgressData.
    /// </summary>
    static int attemptsToExtend;
    
    /// <summary>
    /// Per-level caps on how many gems of a stage or items of a type and kind may be in play; the
    /// list is rebuilt by initLimits and enforced by limitJailWatcher.
    /// </summary>
    List < LimitData > limits = new List<LimitData>();
    
    // scores for stars
    static int star1Score = 10000;
    /// <summary>
    /// Thresholds may be overridden per level by initBaseParams and are static, so they carry over
    /// to a later level whose JSON omits them.
    /// </summary>
    static int star2Score = 20000;
    static int star3Score = 30000;
    
    // flags for stars completion
    static bool star1Completed;
    /// <summary>
    /// Each flag is set once in starsUpdate, so a star's completion is broadcast only once per
    /// level until resetLevelParams clears the flags.
    /// </summary>
    static bool star2Completed;
    static bool star3Completed;
    
    /// <summary>
    /// Points added per exploded object, keyed by ExplodeData.type, while the level is not
    /// completed; a type missing from this table makes the lookup in onExplodeObject throw.
    /// </summary>
    static Dictionary<string, int> worthFor = new Dictionary<string, int>()
    {
        { "gem", 500},
        { "drop", 5000},
        { "obstacle", 2000}
    };
    /// <summary>
    /// Points counted per leftover move when the level is won; winCorrection uses it directly, and
    /// extraMoveWinWorthUnit is this value spread over one chain.
    /// </summary>
    static int extraMoveWinWorth = 1700;
    /// <summary>
    /// Points added per explosion once the level is completed, in place of worthFor.
    /// </summary>
    static int extraMoveWinWorthUnit = 0;
    /// <summary>
    /// Final score that levelCompleted writes into currentScore: the score at the time of the last
    /// TotalChainSize plus 1700 per extra move.
    /// </summary>
    static int winCorrection;
    
    /// <summary>
    /// Gems and items held out of play by the limit checkers: they are parked above the board as
    /// kinematic triggers and taken out of GemPool or ItemManager until a slot frees up.
    /// </summary>
    static List<GameObject> limitJail = new List<GameObject>();
    
    /// <summary>
    /// Remaining goals of the level. Each entry's num counts down toward zero, and the level is won
    /// only when every num is at zero or below.
    /// </summary>
    static List < TargetData > targets = new List < TargetData >();
    
    int levelNum;
    /// <summary>
    /// Size of the chain from the latest MoveStarted; processMoveDoneActions picks the reward gem
    /// from it.
    /// </summary>
    int chainLength;
    /// <summary>
    /// Number of fungus gems when the move started; if no fungus was destroyed during the move,
    /// fungusDistribution spreads the infection.
    /// </summary>
    int fungusInfectedNum;
    
    /// <summary>
    /// Channels are kept on a 0–255 scale, and every place that applies them divides by 255.
    /// </summary>
    static Color wallDefaultColor = new Color(0f, 237f, 209f, 255f);
    
    // short stat methods
    
    public static void StartNewLevel( string sceneType )
    {
        // Replays the level held in the static currentLevel, which is how TryAgain restarts the
        // same level.
        StartNewLevel( sceneType, currentLevel );
    }

    public static void StartNewLevel( string sceneType, int levelNum )
    {
        // The order matters: the statics must be reset before the scene loads, because the new
        // LevelManager reads currentLevel and the score state in Start and levelPrepareComplete.
        currentLevel = levelNum;   
        lostCheckInProgress = false;
        totalMovesCounter = 0;
        resetLevelParams();
        Application.LoadLevel( sceneType );
    }
    
    /// <summary>
    /// moveLeft and the star thresholds are left alone here; initBaseParams sets them from the
    /// level JSON when it has the keys.
    /// </summary>
    private static void resetLevelParams()
    {
        currentScore = 0;
        
        extraMoves = 0;
        totalMovesCounter = 0;
        pureScore = 0;
        
        stars = 0;
        attemptsToExtend = 0;
        star1Completed = star2Completed = star3Completed = false;
    }

    /// <summary>
    /// Play stays inactive and the bowl stays covered until PlayStarted. The level itself is built
    /// one or two frames later in levelPrepareComplete, and the limit watcher runs from the start.
    /// </summary>
    public override void Start()
    {
        base.Start();
        bowlShild.SetActive(true);
        StartCoroutine("limitJailWatcher");
        powerInjector.SetActive(false);
        StartCoroutine("levelPrepareComplete");
        isPlayingActive = false;
        Session.isGameBusy = true;
    }

    private void onPlayStarted()
    {
        bowlShild.SetActive(false);
        isLevelCompleted = false;
        
        // The start date stored here is cleared on a win or a give-up through ResetLevelStartDate.
        StorageManager.GetInstance().SetLevelStartDate(DateTime.UtcNow);
        
        Session.communicationManager.Logger("Player Started level "+currentLevel, 4);

        App.log("==================");
        App.log("Session id="+Session.uid);
        App.log("Stored uid="+StorageManager.GetInstance().GetStoredUid());
    }

    public override void Update()
    {
        base.Update();
        
        // Arrow keys step through levels by reloading the level scene with a changed currentLevel.
        // Unlike StartNewLevel, this path does not call resetLevelParams.
        if ( Input.GetKeyDown( KeyCode.RightArrow ) )
        {
            currentLevel++;
            Application.LoadLevel(Session.levelSceneName);
        }

        if ( Input.GetKeyDown( KeyCode.LeftArrow ) )
        {
            // Stops at 1, so pressing left on level 1 reloads level 1.
            currentLevel = (currentLevel > 1)? currentLevel - 1 : currentLevel;
            Application.LoadLevel(Session.levelSceneName);
        }
    }
    
    /// <summary>
    /// Every listener added here is removed in OnDisable with the same signature, so a destroyed
    /// manager leaves no handlers behind.
    /// </summary>
    void OnEnable()
    {
        Messenger<List<GameObject>, int>.AddListener("MoveStarted", onMoveStarted);
        Messenger<int, int>.AddListener("TotalChainSize", onTotalChainSize);
        Messenger<int>.AddListener("MoveEnded", onMoveEnded);
        Messenger<ExplodeData>.AddListener("ExplodeObject", onExplodeObject);
        Messenger<string, string, Vector2>.AddListener("GemStageChanged", onGemStageChanged);
        Messenger.AddListener("LevelEscapeClicked", onLevelEscapeClicked);
        
        Messenger.AddListener("PlayStarted", onPlayStarted);
        Messenger.AddListener("GiveUp", onGiveUp);
        Messenger.AddListener("BombGiveUp", onBombGiveUp);
        Messenger.AddListener("TryAgain", onTryAgain);
        Messenger<PriceListItem, object>.AddListener("AddPowerUp", onAddPowerUp);
    }

    void OnDisable()
    {
        Messenger<List<GameObject>, int>.RemoveListener("MoveStarted", onMoveStarted);
        Messenger<int, int>.RemoveListener("TotalChainSize", onTotalChainSize);
        Messenger<int>.RemoveListener("MoveEnded", onMoveEnded);
        Messenger<ExplodeData>.RemoveListener("ExplodeObject", onExplodeObject);
        Messenger<string, string, Vector2>.RemoveListener("GemStageChanged", onGemStageChanged);
        Messenger.RemoveListener("LevelEscapeClicked", onLevelEscapeClicked);
        
        Messenger.RemoveListener("PlayStarted", onPlayStarted);
        Messenger.RemoveListener("GiveUp", onGiveUp);
        Messenger.RemoveListener("BombGiveUp", onBombGiveUp);
        Messenger.RemoveListener("TryAgain", onTryAgain);
        Messenger<PriceListItem, object>.RemoveListener("AddPowerUp", onAddPowerUp);
    }
    
    /// <summary>
    /// Builds a snapshot for UI code. Plain values are copied, but targets is the live list, so
    /// later decrements show through it.
    /// </summary>
    public static LevelProgressData GetLevelProgressData()
    {
        LevelProgressData data = new LevelProgressData();
        data.levelNum = currentLevel;
        data.moveLeft = moveLeft;
        data.currentScore = currentScore;
        data.star1Score = star1Score;
        data.star2Score = star2Score;
        data.star3Score = star3Score;
        data.stars = stars;
        data.targets = targets;
        data.attemptsToExtend = attemptsToExtend;
        return data;
    }

    private void onBombGiveUp()
    {
        // Started by name, so StopAllCoroutines in startWinProcess also stops it.
        StartCoroutine("bombExplosure");
    }
    
    /// <summary>
    /// Spreads the win bonus over the explosions of one chain. For example, num 17 and extraMoves 5
    /// give 1700/17*5 = 500 points per explosion while the level is completed. winCorrection is
    /// fixed here as well, so the final score does not depend on how many objects actually explode.
    /// </summary>
    private void onTotalChainSize( int num, int moves ) 
    {
        if( num > 0 )
        {
            extraMoveWinWorthUnit = (int)(1.0f*extraMoveWinWorth/num*extraMoves);
        }
        else
        {
            extraMoveWinWorthUnit = 0;
        }
        
        winCorrection = extraMoveWinWorth*extraMoves + currentScore;
    }

    private IEnumerator bombExplosure()
    {
        // The bomb list is taken before the delay, so only gems that were bombs at this point are
        // checked.
        List <GameObject> gems = GemPool.GetGems(true, "bomb");
        yield return new WaitForSeconds(1.5f);

        foreach( GameObject go in gems )
        {
            Gem g = go.GetComponent<Gem>();
            // Only bombs whose counter has run out (below 1) explode and are hidden; the others
            // stay on the board.
            if( g.GetBombCounter() < 1 )
            {
                GameObject boom = (GameObject)Instantiate( bombExplosurePrefab );
                boom.transform.position = go.transform.position;
                g.stage = "hidden";
            }
        }
        
        yield return new WaitForSeconds(1.5f);
        // Ends by running the normal give-up path, so the lives, logging and shield handling are
        // shared with GiveUp.
        Messenger.Broadcast("GiveUp");
        
        yield return null;
    }

    private void onGiveUp()
    {
        isPlayingActive = false;
        List < GameObject > gems = GemPool.GetGems();
        foreach( GameObject go in gems )
        {
            // Every gem collider becomes a trigger once play stops after a give-up.
            go.GetComponent<Collider2D>().isTrigger = true;
        }
        
        ItemManager.GetInstance().RemoveAllActiveItems();
        
        // Costs one life and logs a failed attempt (result "0").
        FinanceManager.DecreaseLivesNum(1);
        StorageManager.GetInstance().ResetLevelStartDate();
        sendLevelLog(false);
        Session.communicationManager.Logger("Player gave up with level "+currentLevel, 4);
        StartCoroutine("showShadowOnGiveUp");
    }

    private IEnumerator showShadowOnGiveUp()
    {
        yield return new WaitForSeconds(1.2f);
        bowlShild.SetActive(true);
    }
    
    private void onTryAgain()
    {
        LevelManager.StartNewLevel( Session.levelSceneName );
    }

    /// <summary>
    /// Dispatches a bought or used power-up by its id. The "moves" and "bombMoves" ids also clear
    /// the completed, critical and lost-check flags and freeze gravity, so a level that had run out
    /// can continue. "moveextend" and "bombextend" only add moves, and only "moves" counts toward
    /// attemptsToExtend.
    /// </summary>
    private void onAddPowerUp( PriceListItem pitem, object data )
    {
        if ( pitem.powerUpId == "moves" )
        {
            isLevelCompleted = false;
            isCriticalMoves = false;
            lostCheckInProgress = false;
            
            StartCoroutine( addMoves( pitem.num ) );
            Messenger.Broadcast("FreezeGravity");
            attemptsToExtend ++;
        }
        else if(pitem.powerUpId == "bombMoves" )
        {
            isLevelCompleted = false;
            isCriticalMoves = false;
            lostCheckInProgress = false;
            
            StartCoroutine( addBombMoves( pitem.num ) );
            Messenger.Broadcast("FreezeGravity");
        }
        else if(pitem.powerUpId == "shuffle" )
        {
            ShuffleGems();
        }
        else if(pitem.powerUpId == "moveextend" )
        {
            StartCoroutine( addMoves( pitem.num ) );
        }
        else if(pitem.powerUpId == "bombextend" )
        {
            StartCoroutine( addBombMoves( pitem.num, true ) );
        }
        else if(pitem.powerUpId == "solution" )
        {
            StartCoroutine( removeAllFungus() );
        }
        else if(pitem.powerUpId == "ax" )
        {
            // For "ax" and "gibrid", data must be a SelectedEntity; the cast throws for any other
            // type.
            SelectedEntity se = (SelectedEntity)data;
            if( se.selectedType == "gem")
            {
                se.selectedGem.ProcessExplode(false);
            }
            else if( se.selectedType == "obstacle")
            {
                se.selectedItem.ProcessExplode(false);
            }
        }
        else if(pitem.powerUpId == "gibrid" )
        {
            SelectedEntity se = (SelectedEntity)data;
            // The stage string is set exactly as written, and Gem handles what it means.
            se.selectedGem.stage = "gybrid";
        }
    }

    /// <summary>
    /// Adds one move every 0.1 seconds and broadcasts MovesChanged each time, so the counter ticks
    /// up visibly. For example, num 5 takes about 0.5 seconds.
    /// </summary>
    private IEnumerator addMoves( int num )
    {
        Sound.Play("addMoves");
        while (num-- > 0)
        {
            incMoves();
            Messenger<int>.Broadcast("MovesChanged", moveLeft);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Adds num moves only to bombs whose counter is at 0, unless forAll is set, in which case
    /// every bomb gets them. Clearing isCriticalMoves lets play continue after the bomb warning.
    /// </summary>
    private IEnumerator addBombMoves( int num, bool forAll = false )
    {
        List < GameObject > gems = GemPool.GetGems();
        foreach( GameObject gemGO in gems )
        {
            Gem gem = gemGO.GetComponent<Gem>();
            if(gem.stage == "bomb")
            {
                if(( gem.GetBombCounter() == 0 ) || forAll )
                {
                    gem.SetBombCounter(gem.GetBombCounter() + num);
                }
            }
        }
        isCriticalMoves = false;
        Sound.Play("AddBombMoves");
        yield return null;
    }
    
    /// <summary>
    /// Explodes every gem in the "fungus" stage at once; it is the effect of the "solution"
    /// power-up.
    /// </summary>
    private IEnumerator removeAllFungus()
    {
        List < GameObject > gems = GemPool.GetGems();
        foreach( GameObject gemGO in gems )
        {
            Gem gem = gemGO.GetComponent<Gem>();
            if(gem.stage == "fungus")
            {
                gem.ProcessExplode(false);
            }
        }
        yield return null;
    }

    private IEnumerator levelPrepareComplete()
    {
        // Waits one frame so that base.Start and the other objects in the scene finish their setup
        // before the level is read.
        yield return null;
        // A level above the stored maximum is never loaded and shows the under-construction
        // message instead. The same message appears when SetLevel finds no JSON.
        if ( currentLevel > StorageManager.GetInstance().GetMaxLevel() )
        {
            App.log("Max Level Reached");
            Messenger.Broadcast("LevelUnderConstruction");
        }
        else
        {            
            yield return null;
            bool levelReady = SetLevel( currentLevel );
            // The score display is reset to 0 even when the level fails to load.
            Messenger<int>.Broadcast("ScoreChanged", 0);
            if ( levelReady )
            {
                // levelNum was set by SetLevel to currentLevel, so LevelPicked and LevelStarted
                // carry the same number.
                Messenger< Int32 >.Broadcast( "LevelPicked", levelNum );
                Messenger< Int32 >.Broadcast( "MovesChanged", moveLeft );
                Messenger< Int32 >.Broadcast( "LevelStarted", currentLevel );
                
            } else
            {
                App.log("MESSAGE.LevelUnderConstruction");
                Messenger.Broadcast("LevelUnderConstruction");
            }
        }
    }

    private void showVersionUpgradeDialog()
    {
        // Popup description for the ExternalNote handler. One button uses kind 2 with the store
        // URL, the other kind 0 with "escape", and escapeToMap is true.
        Dictionary<string, object> popupInstance = new Dictionary<string, object>
        {
            {"title", App.text("update_version_title")},
            {"text", App.text("update_version_text")},
            {"escapeToMap", true},
            {
                "buttons", new Dictionary<string, object>
                {
                    {"button1", new Dictionary<string, object> { 
                        {"title", App.text("update_version_button_visit")},
                        {"kind", 2},
                        {"param", GLOBALS.ituneURL}
                    }} ,
                    {"button2", new Dictionary<string, object> { 
                        {"title", App.text("update_version_button_escape")},
                        {"kind", 0},
                        {"param", "escape"}
                    }}
                }
            }
        };
        Messenger<object>.Broadcast("ExternalNote", popupInstance);
    }

    /// <summary>
    /// Checks the level's limits every 0.2 seconds, but only during idle time. It runs until the
    /// object is disabled or StopAllCoroutines is called, which startWinProcess does.
    /// </summary>
    private IEnumerator limitJailWatcher()
    {
        while ( true )
        {
            
            // Limits are checked only in idle time, so items are not parked or released while the
            // board is still moving.
            if( isIdleTime() )
            {
                foreach( LimitData ld in limits )
                {
                    if( ld.entity == "gem")
                    {
                        gemLimitChecker(ld);
                    }
                    else
                    {
                        itemLimitChecker(ld);
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }
    
    /// <summary>
    /// Keeps at most ld.num active items of a type and kind. If fewer are active, one jailed match
    /// is released per tick. Otherwise every item from index ld.num onward is parked. For example,
    /// num 2 with 4 active items parks items 2 and 3, and once only 1 is active, one parked item
    /// comes back on the next tick.
    /// </summary>
    private void itemLimitChecker( LimitData ld )
    {
        List<GameObject> items = ItemManager.GetInstance().GetItemsWithMeta(ld.type, ld.kind);
        if(items.Count < ld.num )
        {
            foreach( GameObject go in limitJail )
            {
                Item it = (Item)go.GetComponent(typeof(Item));
                
                if( it == null )
                {
                    continue;
                }
                
                if(( it.type == ld.type) && ( it.kind == ld.kind ))
                {
                    // Removing from limitJail inside the foreach is followed straight away by
                    // break, so the enumeration never continues over the changed list.
                    limitJail.Remove(go);
                    ItemManager.GetInstance().AddToActiveItems(go);
                    it.isKinematic = false;
                    go.GetComponent<Collider2D>().isTrigger = false;
                    go.GetComponent<Rigidbody2D>().isKinematic = false;
                    break;
                }
            }
        }
        else
        {
            for( int i = ld.num; i < items.Count; i ++ )
            {
                GameObject go = items[i];
                // Items already in the jail are skipped, so an item is never parked twice.
                if( limitJail.IndexOf(go) < 0 )
                {
                    limitJail.Add(go);
                    Item it = (Item)go.GetComponent(typeof(Item));
                    ItemManager.GetInstance().RemoveFromActiveItems(go);
                    it.isKinematic = true;
                    go.GetComponent<Collider2D>().isTrigger = true;
                    go.GetComponent<Rigidbody2D>().isKinematic = true;
                    // Parked items go to a random point with x in 1–3 and y in 8–10, held there as
                    // kinematic triggers.
                    go.transform.position = new Vector3(gameUtils.RandomFloatInRange(1, 3), gameUtils.RandomFloatInRange(8, 10), 0);
                }
            }
        }
    }
    
    /// <summary>
    /// Same scheme as itemLimitChecker but for gem stages; only limits whose type is "stage" are
    /// enforced. Released gems go back into GemPool and their physics is turned on again.
    /// </summary>
    private void gemLimitChecker( LimitData ld )
    {
        if( ld.type == "stage") 
        {
            List<GameObject> gems = GemPool.GetGems(true, ld.kind);
            if(gems.Count < ld.num )
            {
                foreach( GameObject go in limitJail )
                {
                    TargetMeta tm = go.GetComponent<TargetMeta>();
                    if(( tm.type == ld.type) && ( tm.kind == ld.kind ))
                    {
                        GemPool.Add( go );
                        limitJail.Remove( go );
                        go.GetComponent<Gem>().isKinematic = false;
                        go.GetComponent<Collider2D>().isTrigger = false;
                        go.GetComponent<Rigidbody2D>().isKinematic = false;
                        break;
                    }
                }
            }
            else
            {
                for( int i = ld.num; i < gems.Count; i ++ )
                {
                    GameObject go = gems[i];
                    
                    if( limitJail.IndexOf(go) < 0 )
                    {
                        // Only extra gems above y 5 are taken, so gems already lower on the board
                        // stay in play even when they are over the limit.
                        if( go.transform.position.y > 5 ) 
                        {
                            limitJail.Add(go);
                            GemPool.RemoveGem(go);
                            go.GetComponent<Gem>().isKinematic = true;
                            go.GetComponent<Collider2D>().isTrigger = true;
                            go.GetComponent<Rigidbody2D>().isKinematic = true;
                            go.transform.position = new Vector3(gameUtils.RandomFloatInRange(1, 3), gameUtils.RandomFloatInRange(8, 10), 0);
                        }
                    }
                }
            }
        }
    }
    
    private void onLevelEscapeClicked()
    {
        Application.LoadLevel( Session.mapSceneName );
    }
    
    /// <summary>
    /// Runs at the start of every move. It spends one move, ticks every bomb down and flags
    /// critical moves when no moves are left or some bomb has reached zero. The chain length and
    /// fungus count saved here are used by processMoveDoneActions.
    /// </summary>
    private void onMoveStarted( List< GameObject > chain, int moveLeftParam )
    {
        chainLength = chain.Count;
        fungusInfectedNum = GemPool.CountGems(true, "fungus");
        decMoves();
        if( moveLeftParam == 0 )
        {
            isCriticalMoves = true;
        }
        
        decreaseBombCounter();
        // getNumberOfBombMoves returns Int32.MaxValue when there are no bombs, so this flags only
        // when some bomb counter is exactly 0.
        if( getNumberOfBombMoves() == 0 )
        {
            isCriticalMoves = true;
        }
        isPlayingActive = true;
    }

    /// <summary>
    /// Before a win, each finished move updates the counter and stars, then either starts the win
    /// or runs the post-move effects. Once startWinProcess has set isLevelCompleted, the next
    /// MoveEnded finishes the level through levelCompleted.
    /// </summary>
    private void onMoveEnded( int currentMove )
    {
        if(!isLevelCompleted)
        {
            Messenger<int>.Broadcast("MovesChanged", GetLevelProgressData().moveLeft);
            starsUpdate();
            
            if( isTargetReached() )
            {
                StorageManager.GetInstance().ResetLevelStartDate();
                startWinProcess();
            }
            else
            {
                StartCoroutine( processMoveDoneActions( currentMove ) );
            }
        }
        else
        {
            levelCompleted();
        }
    }
    
    /// <summary>
    /// StopAllCoroutines also stops limitJailWatcher and any running post-move or lost-check
    /// coroutine, so none of them can act during the win sequence. winProcess is started
    /// afterwards, so it is not stopped.
    /// </summary>
    private void startWinProcess()
    {
            isPlayingActive = false;
            isLevelCompleted = true;
            StopAllCoroutines();
            App.log("WIN");
            
            Sound.Play("allTargetCompleted");
            StartCoroutine("winProcess");
    }

    private IEnumerator winProcess()
    {
        // extraMoves is captured before the countdown, because the countdown overwrites moveLeft.
        extraMoves = moveLeft;
        yield return new WaitForSeconds(0.5f);

        // only for testing
        int bonusMoves = GLOBALS.TEST_MODE ? 0: moveLeft;

        // Each leftover move powers one random normal gem and counts the display down once every
        // 0.4 seconds. For example, 3 moves left show 3, 2 and 1, and then 0 after the loop. When
        // no normal gem is available, that move still counts down.
        while (  bonusMoves > 0 )
        { 
            GameObject go = GemPool.GetRandomGem("normal");
            yield return new WaitForSeconds(0.4f);
            Sound.Play("winShot");
            if ( go != null )
            {
                StartCoroutine(gemWinPowerUp( go, new Vector3( -1, 4, -3)));
            }
            
            moveLeft = bonusMoves;
            Messenger<int>.Broadcast("MovesChanged", moveLeft);
            bonusMoves--;
            
        }
        
        yield return new WaitForSeconds( 0.5f );
        List<GameObject> pgems = GemPool.GetGems(true, "powered");

        // Sends all powered gems as a one-move chain. This class's own onMoveStarted is registered
        // for this message and spends a move, so moveLeft is set to 0 again right after.
        Messenger<List<GameObject>, int>.Broadcast("MoveStarted", pgems, 1);
        moveLeft = 0;
        Messenger<int>.Broadcast("MovesChanged", moveLeft);
        pureScore = currentScore;
    }

    /// <summary>
    /// Updates the stars in order within one call, so a score that passes several thresholds
    /// completes each of them in turn. Progress is a whole percentage: 4500 against 10000 gives 45.
    /// A star is checked only after the one before it is complete.
    /// </summary>
    private void starsUpdate()
    {
        int pers = 0;
        bool completed = false;
        
        // update first star
        if (!star1Completed)
        {
            if ( currentScore >= star1Score )
            {
                star1Completed = true;
                completed = true;
                pers = 100;
                stars = 1;
            }
            else
            {
                pers = currentScore*100 / star1Score;
            }
            spreadStarProgress( 1, pers, completed);
        }

        // update second star
        if (star1Completed && !star2Completed)
        {
            completed = false;
            if ( currentScore >= star2Score )
            {
                star2Completed = true;
                completed = true;
                pers = 100;
                stars = 2;
            }
            else
            {
                pers = currentScore*100 / star2Score;
            }
            spreadStarProgress( 2, pers, completed);
        }

        // update third star
        if (star2Completed && !star3Completed)
        {
            completed = false;
            if ( currentScore >= star3Score )
            {
                star3Completed = true;
                completed = true;
                pers = 100;
                stars = 3;
            }
            else
            {
                pers = currentScore*100 / star3Score;
            }
            spreadStarProgress( 3, pers, completed);
        }
    }

    private void spreadStarProgress( int num, int pers, bool completed = false )
    {
        Messenger<int, int>.Broadcast("StarProgress", num, pers);
        if ( completed )
        {
            Messenger<int>.Broadcast("StarCompleted", num);
        }
    }

    /// <summary>
    /// Lowers the counter of every gem in the "bomb" stage by one; it is called once per move from
    /// onMoveStarted.
    /// </summary>
    private void decreaseBombCounter()
    {
        List < GameObject > gems = GemPool.GetGems();
        foreach( GameObject gemGO in gems )
        {
            Gem gem = gemGO.GetComponent<Gem>();
            if(gem.stage == "bomb")
            {
                gem.DecreaseBombCounter();
            }
        }
    }
    
    /// <summary>
    /// Gives each rainbow gem a new random color from the level's distribution that differs from
    /// its current color. With fewer than two colors no different color exists, and the loop below
    /// would never end.
    /// </summary>
    private void changeRainbowGems()
    {
        if( gemDistribution.Count  < 2 ){
            return;
        }
        List < GameObject > gems = GemPool.GetGems();
        foreach( GameObject gemGO in gems )
        {
            Gem gem = gemGO.GetComponent<Gem>();
            if(gem.stage == "rainbow")
            {
                string rndColor = gem.color;
                while( rndColor == gem.color )
                {
                    List<string> keys = new List <string>(gemDistribution.Keys);
                    rndColor = keys [gameUtils.RandomIntInRange(0, keys.Count)];
                }
                gem.ChangeColor(rndColor);
            }
        }
    }
    
    /// <summary>
    /// Moves each cover from a covered gem to a different random normal gem. Targets chosen earlier
    /// in this pass are excluded, so two covers never land on the same gem, and a covered gem with
    /// no free target keeps its turn unused.
    /// </summary>
    private void changeCoverGems()
    {
        List < GameObject > assignedTarget = new List < GameObject >();
        List < GameObject > coveredGems = GemPool.GetGems(true, "covered");  
        
        foreach( GameObject cgem in coveredGems )
        {
            GameObject ngem = GemPool.GetRandomGem("normal", string.Empty, false, assignedTarget );
            if(ngem == null )
            {
                continue;
            }
            assignedTarget.Add(ngem);
            StartCoroutine( animateCoveringGems( cgem, ngem ));
        }
    }
    
    /// <summary>
    /// Animates one cover from the gem that lost it to its new gem. The cover is parented to the
    /// target, so it follows the target while moving. It grows by 2% twice, then moves 10% of the
    /// remaining local distance every 0.03 seconds until it is within 0.1 of the center, growing 5%
    /// per step while its x scale is below 0.6. Only then does the target become covered.
    /// </summary>
    private IEnumerator animateCoveringGems(GameObject cgem, GameObject ngem)
    {
        yield return null;
        Sound.Play("flyaway");
        cgem.GetComponent<Gem>().Uncover();
        
        GameObject cover = ( GameObject )Instantiate( coverPrefab );
        Transform ct = cover.transform;
        Vector3 cpos = cgem.transform.position;
        cpos.z = -1.5f;
        ct.position = cpos;
        ct.parent = ngem.transform;
        float dist = Vector3.Distance( ct.localPosition, Vector3.zero );
        for ( int i = 0; i < 2; ++i ){
            ct.transform.localScale *= 1.02f;
            yield return new WaitForSeconds( 0.05f );
        }
        
        while ( Vector3.Distance( new Vector2( ct.localPosition.x, ct.localPosition.y ), Vector2.zero ) > 0.1f )
        {
            if ( ct.transform.localScale.x < 0.6f )
            {
                ct.transform.localScale *= 1.05f;
            }
            Vector3 lp = Vector3.Lerp(ct.localPosition, Vector3.zero, 0.1f);
            lp.z = -1.5f;
            ct.localPosition = lp;
            yield return new WaitForSeconds( 0.03f );
        }
        
        Destroy( cover );
        Sound.Play("coverCome");
        ngem.GetComponent<Gem>().Cover();
    }
    
    /// <summary>
    /// Returns the smallest bomb counter on the board, or Int32.MaxValue when there are no bombs.
    /// </summary>
    private int getNumberOfBombMoves()
    {
        int min = Int32.MaxValue;
        List < GameObject > gems = GemPool.GetGems();
        
        foreach( GameObject gemGO in gems )
        {
            Gem gem = gemGO.GetComponent<Gem>();
            if(gem.stage == "bomb")
            {
                int value = gem.GetBombCounter();
                min = ( value < min ) ? value : min;
            }
        }
        return min;
    }
    
    /// <summary>
    /// Post-move work. Rainbow and cover changes start in parallel after 1 second, fungus spreads
    /// if none of it was cleared, and the chain length picks a reward: 10 or more gives a super
    /// gem, 8–9 a powered gem and 5–7 a rose gem. A currentMove of 1 means the last move and starts
    /// the settle check; otherwise a bomb at zero raises BombAlert, and if no bomb is at zero the
    /// critical flag is cleared.
    /// </summary>
    private IEnumerator processMoveDoneActions( int currentMove )
    {
        StartCoroutine("rainbowProcess");
        StartCoroutine("coverProcess");

        // Fungus spreads only when some was present and the count did not drop during the move.
        if ( ( fungusInfectedNum > 0 ) && ( fungusInfectedNum == GemPool.CountGems(true, "fungus" ) ) )
        {
            fungusDistribution();
        }
        if ( chainLength >= 10 )
        {
            yield return StartCoroutine( createSuperBall() );
        }
        else if ( chainLength >= 8 )
        {
            yield return StartCoroutine( gemPowerUp() );
        }
        else if ( chainLength >= 5 )
        {
            yield return StartCoroutine( createRoseBall() );
        }
        App.log("CurrentMove = "+currentMove);
        if ( currentMove == 1 )
        {
            // Waits for the lost check, so the method finishes only after the win or out-of-moves
            // decision.
            yield return StartCoroutine("beSureItIsLost");
        }
        else if ( getNumberOfBombMoves() == 0 )
        {
            Messenger.Broadcast("BombAlert");
        }
        else
        {
            isCriticalMoves = false;
        }
        yield return null;
    }
    
    private IEnumerator rainbowProcess()
    {
        yield return new WaitForSeconds(1f);
        changeRainbowGems();
    }

    private IEnumerator coverProcess()
    {
        yield return new WaitForSeconds(1f);
        changeCoverGems();
    }

    /// <summary>
    /// Static and cleared by StartNewLevel and by the "moves" and "bombMoves" power-ups. It stops
    /// onExplodeObject from starting a second final check while one is running.
    /// </summary>
    static bool lostCheckInProgress = false;
    
    /// <summary>
    /// On the last move, waits until the falling drops settle before deciding. It loops until their
    /// velocity is near zero, then waits 0.5 seconds and checks again so that a brief pause does
    /// not count as settled. The result is a win only if all targets are reached and the first
    /// star's score is met; otherwise gravity freezes and OutOfMoves is sent.
    /// </summary>
    private IEnumerator beSureItIsLost()
    {
        lostCheckInProgress = true;
        App.log("LOST PART HERE");
        yield return new WaitForSeconds(0.01f); // condition has already triggered stop
        while ( true )
        {
            while (areItemsMoving())
            {
                yield return new WaitForSeconds(0.1f);
            }
            
            yield return new WaitForSeconds(0.5f);
            if( ! areItemsMoving())
            {
                break;
            }
        }
        
        if( isTargetReached() && currentScore >= star1Score) 
        {
            StorageManager.GetInstance().ResetLevelStartDate();
            startWinProcess();
        }
        else
        {
            Messenger.Broadcast("FreezeGravity");
            Messenger.Broadcast("OutOfMoves");
        }
        
        yield return null;
    }
    
    /// <summary>
    /// Judges motion only by the summed speed of items with "drop" meta. Gems are not checked, and
    /// with no drops it returns false at once.
    /// </summary>
    private bool areItemsMoving()
    {
        List<GameObject> items = ItemManager.GetInstance().GetItemsWithMeta("drop");
        float sum = 0;
        foreach( GameObject go in items )
        {
            sum += go.GetComponent<Rigidbody2D>().velocity.magnitude;
        }
        
        if( sum > 0.001f )
        {
            return true;
        }
        App.log("Velocity sum < 0.001");
        return false;
    }

    /// <summary>
    /// Turns a random normal gem into a powered gem after 1 second. The injector follows that gem
    /// for 10 steps of 0.1 seconds, about 1 second, before the stage changes.
    /// </summary>
    private IEnumerator gemPowerUp()
    {
        int pt = 10;
        yield return new WaitForSeconds(1f);
        GameObject go = GemPool.GetRandomGem("normal", string.Empty, true);
        Sound.Play("makepower");
        powerInjector.SetActive(true);
        while( pt-- > 0 ) // start number must be above 0
        {
            powerInjector.transform.position = new Vector3( go.transform.position.x, go.transform.position.y, -0.4f);
            yield return new WaitForSeconds(0.1f);
        }
        go.GetComponent<Gem>().stage = "powered";
        powerInjector.SetActive(false);
    }

    /// <summary>
    /// Marks the gem powered at once, then moves a new injector from pos toward the gem in
    /// straight-line steps of 1/30 every 0.02 seconds. The loop runs 29 times, and the injector is
    /// destroyed 1 second after the loop ends.
    /// </summary>
    private IEnumerator gemWinPowerUp( GameObject go, Vector3 pos )
    {
        int pt = 30;
        Vector3 newpos = pos;
        float x = pos.x;
        float y = pos.y;
        float dist = Vector3.Distance(pos, go.transform.position);
        float step = 1f / pt;
        float way = 0;
        GameObject power = ( GameObject )Instantiate( winPowerInjectorPrefab );
        go.GetComponent<Gem>().stage = "powered";
        
        while( --pt > 0 ) // start number must be above 0
        {
            power.transform.position = newpos;
            yield return new WaitForSeconds(0.02f);
            newpos = Vector3.Lerp(pos, go.transform.position, way);
            way += step;
        }
        
        yield return new WaitForSeconds(1f);
        Destroy( power );
    }
    
    /// <summary>
    /// Same timing as gemPowerUp, but it uses the super injector, plays a different sound and sets
    /// the "super" stage.
    /// </summary>
    private IEnumerator createSuperBall()
    {
        int pt = 10;
        yield return new WaitForSeconds(1f);
        GameObject go = GemPool.GetRandomGem("normal", string.Empty, true);
        Sound.Play("makesuper");
        superPowerInjector.SetActive(true);
        while( pt-- > 0 ) // start number must be above 0
        {
            superPowerInjector.transform.position = new Vector3( go.transform.position.x, go.transform.position.y, -0.4f);
            yield return new WaitForSeconds(0.1f);
        }
        go.GetComponent<Gem>().stage = "super";
        superPowerInjector.SetActive(false);
    }
    
    /// <summary>
    /// Same timing as createSuperBall and uses the same injector, with no sound, and sets the
    /// "rose" stage.
    /// </summary>
    private IEnumerator createRoseBall()
    {
        int pt = 10;
        yield return new WaitForSeconds(1f);
        GameObject go = GemPool.GetRandomGem("normal", string.Empty, true);
        superPowerInjector.SetActive(true);
        while( pt-- > 0 ) // start number must be above 0
        {
            superPowerInjector.transform.position = new Vector3( go.transform.position.x, go.transform.position.y, -0.4f);
            yield return new WaitForSeconds(0.1f);
        }
        go.GetComponent<Gem>().stage = "rose";
        superPowerInjector.SetActive(false);
    }
    
    /// <summary>
    /// Shuffles the fungus gems and lets the first one that has an unprotected gem within
    /// powerDistance infect one of those gems at random. At most one gem is infected per call, and
    /// nothing changes when every fungus gem is blocked.
    /// </summary>
    private void fungusDistribution()
    {
        List<GameObject> fungusGems = GemPool.GetGems(true, "fungus" );
        gameUtils.Shuffle<GameObject>(fungusGems);
        foreach( GameObject go in fungusGems )
        {
            GameObject[] reachableGems = GemPool.GetReachableGems( go, powerDistance, false );
            List < Gem > nearestFreeGems = new List<Gem>();
            foreach( GameObject rgem in reachableGems )
            {
                Gem gem = rgem.GetComponent<Gem>();
                if( !gem.isFungusProtected() )
                {
                    nearestFreeGems.Add( gem );
                }
            }
            if( nearestFreeGems.Count == 0 )
            {
                continue;
            }
            int rand = gameUtils.RandomIntInRange(0, nearestFreeGems.Count);
            nearestFreeGems[ rand ].stage = "fungus";
            return; // random fungus infects random neighbour
        }
    }

    /// <summary>
    /// With targets, the result is true only when every target num is at zero or below. A level
    /// without targets is instead won by reaching the first star's score.
    /// </summary>
    private bool isTargetReached()
    {
        bool res = true;
        if( targets.Count > 0 )
        {
            foreach( TargetData td in targets )
            {
                if( td.num > 0)
                {
                    res = false;
                }
            }
        }
        else
        { 
            res = currentScore >= star1Score;
        }
        return res;
    }

    /// <summary>
    /// Finishes a won level. It replaces the score with winCorrection, recounts the stars, stores
    /// the result and unlocks the next level, then reports the total stars and logs success. The
    /// order matters, because the stored LevelResult and the broadcast must carry the corrected
    /// score and stars.
    /// </summary>
    private void levelCompleted()
    {
        isLevelCompleted = true;
        currentScore = winCorrection; //correct score with extra moves bonus
        starsUpdate();  // recount stars
        Messenger<int>.Broadcast("ScoreChanged", currentScore);
        LevelResult lr = new LevelResult(){score = currentScore, stars = stars};
        StorageManager.GetInstance().UpdateLevelResult(currentLevel, lr);
        int unlocked = StorageManager.GetInstance().GetUnlockedLevel();
        // The next level is unlocked only when this one was the furthest unlocked or beyond it.
        // For an admin who jumped ahead, for example unlocked 5 and playing 9, the value is left
        // unchanged.
        if( unlocked <= currentLevel )
        {
            if( !(Session.isAdmin && currentLevel > unlocked+1 ) )
            {
                StorageManager.GetInstance().SetUnlockedLevel( currentLevel+1);    
            }
        }
        
        Messenger<int, LevelResult>.Broadcast("LevelCompleted", currentLevel, lr);
        
        if( Session.amazonAllow)
        {
            int sum = 0;
            int passedBlocks = StorageManager.GetInstance().GetPassedBlocks();
            // Sums stars over blocks 0 to passedBlocks inclusive, so the count is passedBlocks +
            // 1.
            for( int i = 0; i <= passedBlocks; i++ )
            {
                sum += StorageManager.GetInstance().GetBlockStarsNum(i);
            }
            Debug.Log("LevelManager: report overall stars:"+sum+" to Amazon");
            Social.ReportScore( sum, GLOBALS.amazonLeaderboardStarsID, amazonReportScoreCallback);
        }
        
        sendLevelLog();
    }
    private void amazonReportScoreCallback( bool success )
    {
           Debug.Log("amazonReportScoreCallback: success="+success);
    }
    
    /// <summary>
    /// Adds points for every exploded object: the fixed worth per type during play, or the win
    /// bonus unit after completion. It also counts the object toward any matching target, and a
    /// target already at zero is not decremented.
    /// </summary>
    private void onExplodeObject( ExplodeData ed )
    {
        if (isLevelCompleted)
        {
            currentScore += extraMoveWinWorthUnit;
        }
        else
        {
            currentScore += worthFor [ ed.type ];    
        }
        
        TargetData td = getTargetData(ed.type, ed.kind);
        if(td != null && td.num > 0)
        {
            td.num--;
            Messenger<TargetData, Vector2>.Broadcast("TargetInvolved", td, ed.loc);
        }
        
        Messenger<int>.Broadcast("ScoreChanged", currentScore);
        starsUpdate();
        
        // Catches a win that comes from explosions after the move logic has finished. Running
        // processMoveDoneActions with 1 treats it as the last move, so the settle check decides
        // the outcome, and lostCheckInProgress keeps it from starting twice.
        if((isTargetReached() == true) && (currentScore >= star1Score) && (!lostCheckInProgress) && (!isLevelCompleted))
        {
            lostCheckInProgress = true;
            App.log("Last banana met the ground!");
            StartCoroutine( processMoveDoneActions(1));

        }
        
    }
    
    /// <summary>
    /// A gem leaving a stage counts toward a target of type "stage" whose kind is that old stage.
    /// </summary>
    private void onGemStageChanged( string oldStage, string newStage, Vector2 loc )
    {
        TargetData td = getTargetData("stage", oldStage);
        if(td != null && td.num > 0)
        {
            td.num--;
            Messenger<TargetData, Vector2>.Broadcast("TargetInvolved", td, loc);
        }
    }
    
    /// <summary>
    /// Returns the first target that matches both type and kind, or null when there is none.
    /// </summary>
    private TargetData getTargetData( string type, string kind)
    {
            foreach( TargetData td in targets )
            {
                if(( td.type == type) && ( td.kind == kind ))
                {
                    return td;
                }
            }
        return null;
    }
    
    /// <summary>
    /// Loads the level JSON and builds the level. JSON stored through StorageManager comes first,
    /// and the bundled resource "levels/level" plus the number is the fallback. It returns false
    /// only when neither exists.
    /// </summary>
    public bool SetLevel ( int CurrentLevelNum )
    {
        levelNum = CurrentLevelNum;
        
        string levelJson = StorageManager.GetInstance().GetLevelJson(levelNum);
        
        if( levelJson == string.Empty)
        {
            string path = "levels/level"+ levelNum;
            TextAsset ta = Resources.Load( path ) as TextAsset;
            if ( ta == null )
            {
                return false;
            }
            levelJson = ta.text;
        }
        Dictionary< string, object > levelData = Json.Deserialize ( levelJson ) as Dictionary<string, object>;
        initLevel(levelData);
        return true;
    }
    
    /// <summary>
    /// Builds the level in a fixed order: base values, the color distribution, gems, items,
    /// targets, limits and power-ups. Targets are broadcast only after they are built. The jail
    /// list is replaced with a new one at the end.
    /// </summary>
    private void initLevel( Dictionary<string, object> ld )
    {
        initBaseParams( ld );
        initGemDistribution( ld );
        initLevelGems( ld );
        initLevelItems( ld );
        initTargets( ld );
        initLimits( ld );
        initPowerups( ld );

        Messenger<List<TargetData>>.Broadcast("TargetIsSet",targets);
        initDone = true;
        limitJail = new List<GameObject>();
    }

    /// <summary>
    /// Each limit needs the keys entity, type, kind and num; a missing key throws, and num must fit
    /// in Int16.
    /// </summary>
    private void initLimits( Dictionary<string, object> ld )
    {
        limits = new List<LimitData>();
        object limitsParam;
        if( ld.TryGetValue( "limits", out limitsParam))
        {
            foreach( Dictionary<string, object> limit in (List<object>)limitsParam)
            {
                Int16 num = Convert.ToInt16(limit["num"].ToString());
                limits.Add(new LimitData{
                    entity = limit["entity"].ToString(),
                    type = limit["type"].ToString(),
                    kind = limit["kind"].ToString(),
                    num = num
                });
            }
        }
    }
    
    private void initTargets( Dictionary<string, object> ld )
    {
        // num and maxNum start equal; only num counts down during play.
        targets = new List<TargetData>();
        object targetsParam;
        if( ld.TryGetValue( "targets", out targetsParam))
        {
            foreach( Dictionary<string, object> target in (List<object>)targetsParam)
            {
                Int16 num = Convert.ToInt16(target["num"].ToString());
                targets.Add(new TargetData{
                    type = target["type"].ToString(),
                    kind = target["kind"].ToString(),
                    num = num,
                    maxNum = num
                });
            }
        }
    }

    private void initPowerups( Dictionary<string, object> ld )
    {
        powerups.Clear();
        foreach(KeyValuePair<string,PowerupMeta> pm in GLOBALS.powerupMeta)
        {
            powerups.Add(pm.Key);
        }
    }
    
    /// <summary>
    /// Each key is optional. Because these fields are static, a missing key keeps whatever value
    /// the previous level or play left, not the initializers' numbers.
    /// </summary>
    private void initBaseParams( Dictionary<string, object> ld )
    {
        maxGems = initIntOrDefault(ld, "maxGems", maxGems);
        moveLeft = initIntOrDefault(ld, "moves", moveLeft);
        star1Score = initIntOrDefault(ld, "star1Score", star1Score);
        star2Score = initIntOrDefault(ld, "star2Score", star2Score);
        star3Score = initIntOrDefault(ld, "star3Score", star3Score);
    }
    
    private void initLevelItems( Dictionary<string, object> ld )
    {
        object param;
        ItemManager im = ItemManager.GetInstance();
        if ( ld.TryGetValue( "items", out param ) )
        {
            foreach(Dictionary<string, object> item in (List<object>)param )
            {
                // num defaults to 1, and a num of zero or less creates nothing for that entry.
                int k = ( item.ContainsKey( "num" ) ) ? int.Parse( item ["num"].ToString() ) : 1;
                while ( k-- > 0 )  // initiated items num should be more 0
                {
                    string kind = item ["kind"].ToString();
                    GameObject go = im.CreateItem(kind);
                    if ( go == null )
                    {
                        // When CreateItem returns null, that copy is skipped and the loop still
                        // counts it.
                        continue;
                    }
                    
                    Item it = go.GetComponent<Item>();
                    if ( item.ContainsKey( "position" ) )
                    {
                        Dictionary<string, object> pos = (Dictionary<string, object>)item ["position"];
                        float y = float.Parse(pos["y"].ToString());
                        // A y of -1 means "drop in from above": the item is placed at x 0 and a
                        // random y between 18 and 20, and the JSON's x is ignored.
                        if(y == -1)
                        {
                            go.transform.position = new Vector3(0, gameUtils.RandomFloatInRange(18, 20), 0);
                        }
                        else
                        {
                            go.transform.position = new Vector3( float.Parse(pos["x"].ToString()), y, 0 );
                        }
                    }
                    
                    if ( item.ContainsKey( "isKinematic" ) )
                    {
                        go.GetComponent<Rigidbody2D>().isKinematic = Convert.ToBoolean(item ["isKinematic"].ToString());
                        it.isKinematic = Convert.ToBoolean(item ["isKinematic"].ToString());
                    }
                    
    
                    // The exact type is compared, so hardness applies only to Obstacle itself and
                    // not to subclasses of it.
                    if ( item.ContainsKey( "hardness" ) && it.GetType() == typeof(Obstacle) )
                    {
                        ((Obstacle)it).hardness = int.Parse( item ["hardness"].ToString() );
                    }

                    if ( item.ContainsKey( "rotation" ) )
                    {
                        go.transform.Rotate( new Vector3( 0f, 0f, float.Parse( item [ "rotation" ].ToString() ) ) );
                    }

                    if ( item.ContainsKey( "color" ) )
                    {
                        Dictionary<string, object> param1 = (Dictionary<string, object>)item ["color"];
                        // Missing channels fall back to the default wall color. All channels are
                        // then divided by 255, so the JSON uses a 0–255 scale.
                        float r = (param1.ContainsKey("r"))? float.Parse(param1["r"].ToString()) : wallDefaultColor.r;
                        float g = (param1.ContainsKey("g"))? float.Parse(param1["g"].ToString()) : wallDefaultColor.g;
                        float b = (param1.ContainsKey("b"))? float.Parse(param1["b"].ToString()) : wallDefaultColor.b;
                        float a = (param1.ContainsKey("a"))? float.Parse(param1["a"].ToString()) : wallDefaultColor.a;
                        go.GetComponent<SpriteRenderer>().color = new Color(r/255, g/255, b/255, a/255);
                    }
                    else
                    {
                        if( it.type == "wall")
                        {
                            // Walls without a color get the default color on a child renderer,
                            // while a JSON color is set on the root renderer.
                            go.GetComponentInChildren<SpriteRenderer>().color = new Color(wallDefaultColor.r/255, wallDefaultColor.g/255, wallDefaultColor.b/255, wallDefaultColor.a/255);
                        }
                    }
                }
            }
        }
    }

    private void initLevelGems( Dictionary<string, object> ld )
    {
        object param;
        if ( ld.TryGetValue( "gems", out param ) )
        {
            foreach(Dictionary<string, object> gem in (List<object>)param )
            {
                // Same entry format as items. ActivateOneGem returns the gem, and a stage of
                // "bomb" together with "moves" sets its starting bomb counter.
                int k = ( gem.ContainsKey( "num" ) ) ? int.Parse( gem ["num"].ToString() ) : 1;
                while ( k-- > 0 )  // initiated gems num should be more 0
                {
                    string color = gem ["color"].ToString();
                    GameObject go = ActivateOneGem( color, false );
                    Gem gm = go.GetComponent<Gem>();
                    if ( gem.ContainsKey( "stage" ) )
                    {
                        gm.stage = gem ["stage"].ToString();
                    }
                    if ( gem.ContainsKey( "position" ) )
                    {
                        Dictionary<string, object> pos = (Dictionary<string, object>)gem ["position"];
                        float y = float.Parse(pos["y"].ToString());
                        if(y == -1)
                        {
                            go.transform.position = new Vector3(0, gameUtils.RandomFloatInRange(18, 20), 0);
                        }
                        else
                        {
                            go.transform.position = new Vector3( float.Parse(pos["x"].ToString()), y, 0 );
                        }
                    }
                    if ( gem.ContainsKey( "isKinematic" ) )
                    {
                        gm.isKinematic = Convert.ToBoolean(gem ["isKinematic"].ToString());
                        go.GetComponent<Rigidbody2D>().isKinematic = Convert.ToBoolean(gem ["isKinematic"].ToString());
                    }
                    if ( gm.stage == "bomb" && gem.ContainsKey( "moves" ) )
                    {
                        gm.SetBombCounter( int.Parse(gem ["moves"].ToString()) );
                    }
                }
            }
        }
    }

    /// <summary>
    /// The distribution is replaced only when the JSON has "gemDistribution"; otherwise the
    /// existing entries stay. Either way SetLevelDistributionColors runs afterwards. A color listed
    /// twice throws in Add.
    /// </summary>
    private void initGemDistribution( Dictionary<string, object> ld )
    {
        object dstrParam;
        if ( ld.TryGetValue( "gemDistribution", out dstrParam ) )
        {
            gemDistribution.Clear();
            foreach(Dictionary<string, object> pair in (List<object>)dstrParam)
            {
                string color = pair ["name"].ToString();
                int num = Convert.ToInt16(pair ["quota"]);
                gemDistribution.Add(color, num);
            }
        }
        SetLevelDistributionColors();
    }

    /// <summary>
    /// The value is converted through its string form, so a whole number such as 30 parses, but a
    /// fractional value like 12.5 throws.
    /// </summary>
    private int initIntOrDefault( Dictionary<string, object> ld, string name, int defaultVal )
    {
        if ( ld.ContainsKey( name ) )
        {
            return Convert.ToInt32( ld [name].ToString() );
        }
        return defaultVal;
    }
    
    private void incMoves( int num = 1 )
    {
        moveLeft += num;
    }

    private void decMoves( int num = 1 )
    {
        moveLeft -= num;
        // Every spent move is also counted in totalMovesCounter, which the level log reports as
        // totalMoves.
        totalMovesCounter ++;
    }

    ItemManager itemManager;
    
    /// <summary>
    /// Fetches the ItemManager instance on first use and caches it in itemManager.
    /// </summary>
    private ItemManager getItemManager()
    {
        if(itemManager == null)
        {
            itemManager = ItemManager.GetInstance();
        }
        return itemManager;
    }
    
    /// <summary>
    /// Success is always logged as text. The backbone log is sent only when connected and when
    /// level logging is enabled. Its payload is JSON built by string concatenation, for example
    /// {"totalMoves":12,"level":5,"result":1,"score":42000,"pscore":38000}.
    /// </summary>
    private static void sendLevelLog(bool success = true)
    {
        if(success)
        {
            Session.communicationManager.Logger("Player completed level "+currentLevel +" with score "+currentScore, 3);
        }
        if(!CommunicationManager.IsConnected() || !Session.isSendLevelLog)
        {
            return;
        }
        
        string result = success ? "1" : "0";
        int tm = totalMovesCounter;
        
        string customParams = "{\"totalMoves\":"+tm+",\"level\":"+currentLevel+",\"result\":"+result+",\"score\":"+currentScore+",\"pscore\":"+pureScore+"}";        

        PostPackData data = new PostPackData()
        {
            actionId = "levelLog",
            data = customParams
        };
        Session.BackboneService.Send(data, sendLevelLogCallback);
    }
    
    private static void sendLevelLogCallback(string result)
    {
        App.log("LevelLogResult = "+result);
    }
}
