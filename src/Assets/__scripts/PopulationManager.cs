/*
 * Keeps a bowl of physics gems topped up to maxGems and turns mouse drags into moves. Each frame
 * Update refills the bowl, sends the pending MoveEnded, releases a gravity freeze and pops drops
 * and balloons, reshuffles when the settled board has no clusters, and reads input. Releasing a
 * long enough chain broadcasts MoveStarted, which onMoveStarted here also handles: it explodes the
 * chain and what it reaches, then marks the move as ending on the next frame. New gem colours come
 * from distributionColors, which only SetLevelDistributionColors fills, and nothing runs until
 * initDone is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopulationManager : MonoBehaviour
{
    public bool isLevelCompleted;
    public bool isCriticalMoves;
    public bool initDone;
    public int maxGems = 40;
    public float powerDistance = 0.65f;
    /// <summary>
    /// Each count is how many copies of that colour go into distributionColors, so it acts as a
    /// weight: red 2 and the rest 1 gives red 2 picks in 5.
    /// </summary>
    public Dictionary<string, int> gemDistribution = new Dictionary<string, int>()
    {
        { "red", 1 },
        { "green", 1 },
        { "blue", 1 },
        { "orange", 1 }
    };

    /// <summary>
    /// Serves both as the pointer hit radius in gemAt and as the half-height of the row a powered
    /// gem clears.
    /// </summary>
    static float pickRadius = 0.3f;
    static float sensorHeight = 0.4f;
    /// <summary>
    /// A gem above this height keeps the board unsettled, and a non-trigger balloon above it pops.
    /// </summary>
    static float topHeight = 5.1f;

    List<string> distributionColors = new List<string>();
    List<GameObject> chain = new List<GameObject>();
    /// <summary>
    /// Counts every activation; a bottom fill places gem slot at column slot % 7 and row slot / 7,
    /// so slot 9 lands at x 0.35 + 2 * 0.58 = 1.51, y 0.3 + 1 * 0.56 = 0.86.
    /// </summary>
    int slot;
    bool filled;
    /// <summary>
    /// Until the first move the bowl refills every frame, even while play is not active.
    /// </summary>
    bool anyMove;
    bool frozen;
    bool shadowSeen;
    /// <summary>
    /// Requests one no-moves scan; it stays set until the board is idle and settled enough to run
    /// it.
    /// </summary>
    bool clusterCheck;
    bool moveEndPending;
    /// <summary>
    /// Equals moveLeft when the move began: with 5 moves left, MoveStarted carries 4 and MoveEnded
    /// carries 4 + 1 = 5.
    /// </summary>
    int moveEndParam;
    /// <summary>
    /// Input and the idle check wait until 1.2 s after a move starts.
    /// </summary>
    float busyUntil;

    public virtual void Start()
    {
        // processInput broadcasts MoveStarted itself, so this listener is how its own moves get
        // exploded.
        Messenger<List<GameObject>, int>.AddListener("MoveStarted", onMoveStarted);
        Messenger.AddListener("FreezeGravity", onFreezeGravity);
    }

    void OnDestroy()
    {
        // Unregistering here stops the static Messenger calling into a destroyed component.
        Messenger<List<GameObject>, int>.RemoveListener("MoveStarted", onMoveStarted);
        Messenger.RemoveListener("FreezeGravity", onFreezeGravity);
    }

    public virtual void Update()
    {
        if( !initDone )
        {
            return;
        }
        // The first pass always fills, from the bottom grid since filled is still false; later
        // refills drop from the top and happen only while not frozen, and while play is active or
        // no move has been made yet.
        if( !filled || ( !frozen && ( LevelManager.isPlayingActive || !anyMove ) ) )
        {
            fillBowl( filled );
            // Only the first fill requests a cluster scan here.
            clusterCheck |= !filled;
            filled = true;
        }
        // MoveEnded goes out one frame after onMoveStarted set it pending, and each ended move
        // requests a new cluster scan.
        if( moveEndPending )
        {
            moveEndPending = false;
            clusterCheck = true;
            Messenger<int>.Broadcast("MoveEnded", moveEndParam);
        }
        watchFrozen();
        watchSensors();
        // All gems must sit below topHeight and move slower than 0.05 before the board is judged
        // to have no clusters.
        if( clusterCheck && isIdleTime() && !frozen && !isLevelCompleted && gemsSettled() )
        {
            clusterCheck = false;
            if( GemPool.getAllPossibleClasters( powerDistance ).Count == 0 )
            {
                // Shuffles at most 10 times; the note is shown even if every attempt still leaves
                // no cluster.
                int tries = 10;
                do
                {
                    ShuffleGems();
                } while( --tries > 0 && GemPool.getAllPossibleClasters( powerDistance ).Count == 0 );
                Messenger<string, float>.Broadcast("ShowNote", App.text("no_moves_reshuffle"), 2f);
            }
        }
        processInput();
    }

    public GameObject ActivateOneGem( string color, bool fromTop )
    {
        GameObject go = GemPool.GetOneInactiveGem( color );
        // A top drop goes over the lowest column at least 0.6 above its top and never below 5.8,
        // so a column topped at 5.5 gets y 6.1.
        int column = fromTop ? lowestColumn() : slot % 7;
        float y = fromTop ? Mathf.Max( 5.8f, columnTop( column ) + 0.6f ) : 0.3f + slot / 7 * 0.56f;
        go.transform.position = new Vector3( 0.35f + column * 0.58f, y, 0 );
        slot++;
        go.SetActive( true );
        // Velocity is zeroed so the gem starts at rest at its new place.
        go.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Gem gem = go.GetComponent<Gem>();
        // This flag is what watchFrozen puts back on the Rigidbody2D when a freeze ends.
        gem.isKinematic = false;
        gem.stage = "normal";
        return go;
    }

    public void SetLevelDistributionColors()
    {
        // Cleared first so calling this again rebuilds the list instead of adding to it.
        distributionColors.Clear();
        foreach( KeyValuePair<string, int> pair in gemDistribution )
        {
            for( int i = 0; i < pair.Value; i++ )
            {
                distributionColors.Add( pair.Key );
            }
        }
    }

    public void ShuffleGems()
    {
        // Only shufflable gems trade places; the rest keep their positions.
        List<GameObject> gems = GemPool.GetGems( true, "", "", true ).FindAll( go => go.GetComponent<Gem>().isShufflable() );
        List<Vector3> places = gems.ConvertAll( go => go.transform.position );
        gameUtils.Shuffle<Vector3>( places );
        for( int i = 0; i < gems.Count; i++ )
        {
            gems[i].transform.position = places[i];
        }
        Messenger.Broadcast("Shuffled");
    }

    public bool isIdleTime()
    {
        return initDone && !moveEndPending && chain.Count == 0 && Time.time >= busyUntil;
    }

    private void fillBowl( bool fromTop )
    {
        // A full or overfull pool gives zero or a negative count, and then nothing is added.
        int missing = maxGems - GemPool.CountGems();
        while( missing-- > 0 )
        {
            ActivateOneGem( distributionColors[ gameUtils.RandomIntInRange( 0, distributionColors.Count ) ], fromTop );
        }
    }

    // new gems fall where gems left: over the column whose top is lowest
    private int lowestColumn()
    {
        int best = 0;
        // On equal heights the lower column index wins.
        float lowest = columnTop( 0 );
        for( int c = 1; c < 7; c++ )
        {
            float top = columnTop( c );
            if( top < lowest )
            {
                best = c;
                lowest = top;
            }
        }
        return best;
    }

    private float columnTop( int column )
    {
        // An empty column reports 0; a gem belongs to a column when its x is within 0.29, half the
        // 0.58 spacing, of that column's centre.
        float top = 0;
        foreach( GameObject go in GemPool.GetGems() )
        {
            if( Mathf.Abs( go.transform.position.x - 0.35f - column * 0.58f ) < 0.29f )
            {
                top = Mathf.Max( top, go.transform.position.y );
            }
        }
        return top;
    }

    private bool gemsSettled()
    {
        foreach( GameObject go in GemPool.GetGems() )
        {
            if( go.transform.position.y > topHeight || go.GetComponent<Rigidbody2D>().velocity.magnitude > 0.05f )
            {
                return false;
            }
        }
        return true;
    }

    private void onFreezeGravity()
    {
        // shadowSeen is reset so the freeze ends only after a dialog appears and then closes.
        frozen = true;
        shadowSeen = false;
        foreach( GameObject go in GemPool.GetGems() )
        {
            go.GetComponent<Rigidbody2D>().isKinematic = true;
        }
    }

    // play resumes when the dialog shown after the freeze is gone
    private void watchFrozen()
    {
        if( !frozen )
        {
            return;
        }
        // Two steps: first the shadow must be seen active, then inactive, before gravity returns.
        if( ShadowManager.IsActive )
        {
            shadowSeen = true;
        }
        else if( shadowSeen )
        {
            frozen = false;
            foreach( GameObject go in GemPool.GetGems() )
            {
                // Each gem gets back its own stored kinematic flag instead of all becoming
                // dynamic.
                go.GetComponent<Rigidbody2D>().isKinematic = go.GetComponent<Gem>().isKinematic;
            }
            Messenger.Broadcast("UnfreezeGravity");
        }
    }

    // drops meet the bottom sensors, balloons pop at the top
    private void watchSensors()
    {
        foreach( GameObject go in ItemManager.GetInstance().GetItemsWithMeta( "drop" ) )
        {
            if( go.transform.position.y < sensorHeight )
            {
                go.GetComponent<DropObject>().inContactWithSensor();
            }
        }
        foreach( GameObject go in GemPool.GetGems( true, "balloon" ) )
        {
            if( go.transform.position.y > topHeight && !go.GetComponent<Collider2D>().isTrigger )
            {
                go.GetComponent<Gem>().ProcessExplode( true );
            }
        }
    }

    private void processInput()
    {
        // Any blocking state drops a half-drawn chain along with its lines.
        if( frozen || moveEndPending || Time.time < busyUntil || isLevelCompleted || ShadowManager.IsActive || LevelManager.GetLevelProgressData().moveLeft < 1 )
        {
            if( chain.Count > 0 )
            {
                chain.Clear();
                lineDrawer.cleanLines();
            }
            return;
        }
        Vector3 p = Camera.main.ScreenToWorldPoint( Input.mousePosition );
        if( Input.GetMouseButtonDown( 0 ) )
        {
            chain.Clear();
            GameObject go = gemAt( p );
            if( go != null && go.GetComponent<Gem>().isConnectable() )
            {
                chain.Add( go );
                lineDrawer.drawLine( chain );
            }
        }
        else if( Input.GetMouseButton( 0 ) && chain.Count > 0 )
        {
            GameObject go = gemAt( p );
            GameObject last = chain[ chain.Count - 1 ];
            if( go == null || go == last )
            {
                return;
            }
            // Dragging back onto the second-to-last gem undoes the last link.
            if( chain.Count > 1 && go == chain[ chain.Count - 2 ] )
            {
                chain.Remove( last );
            }
            else if( !chain.Contains( go ) && GemPool.isGemReachable( last, powerDistance, go )
                && chain.TrueForAll( c => go.GetComponent<Gem>().isMatchabgeWithGem( c.GetComponent<Gem>() ) ) )
            {
                chain.Add( go );
            }
            lineDrawer.cleanLines();
            lineDrawer.drawLine( chain );
        }
        else if( chain.Count > 0 )
        {
            // The field gets a fresh list before the broadcast, so the list handed to listeners is
            // never cleared by later input.
            List<GameObject> move = chain;
            chain = new List<GameObject>();
            lineDrawer.cleanLines();
            // The AND binds first: three or more gems, or exactly two led by a superball; shorter
            // chains are dropped without a move.
            if( move.Count >= 3 || move.Count == 2 && move[0].GetComponent<Gem>().isSuperBall() )
            {
                Messenger<List<GameObject>, int>.Broadcast("MoveStarted", move, LevelManager.GetLevelProgressData().moveLeft - 1);
            }
        }
    }

    private GameObject gemAt( Vector3 p )
    {
        GameObject res = null;
        // Picks the nearest gem strictly closer than pickRadius; if none is that close the result
        // is null.
        float best = pickRadius;
        foreach( GameObject go in GemPool.GetGems( true, "", "", true ) )
        {
            float d = Vector2.Distance( p, go.transform.position );
            if( d < best )
            {
                best = d;
                res = go;
            }
        }
        return res;
    }

    private void onMoveStarted( List<GameObject> moveChain, int moves )
    {
        anyMove = true;
        // The list grows while it is walked by index, so gems pulled in by a power are expanded
        // too: a rose adds its neighbours, and a powered neighbour among them adds its whole row.
        List<GameObject> gems = new List<GameObject>( moveChain );
        for( int i = 0; i < gems.Count; i++ )
        {
            foreach( GameObject go in poweredReach( gems[i], moveChain ) )
            {
                if( !gems.Contains( go ) )
                {
                    gems.Add( go );
                }
            }
        }
        // touched holds neighbours that react to explosions but are not part of the move; they
        // explode without being counted.
        List<GameObject> touched = new List<GameObject>();
        List<GameObject> items = new List<GameObject>();
        foreach( GameObject go in gems )
        {
            foreach( GameObject near in GemPool.GetReachableGems( go, powerDistance, false ) )
            {
                if( near.GetComponent<Gem>().isExplodeSensible() && !gems.Contains( near ) && !touched.Contains( near ) )
                {
                    touched.Add( near );
                }
            }
            foreach( GameObject it in ItemManager.GetInstance().GetExplodableItemsInContactWith( go ) )
            {
                if( !items.Contains( it ) )
                {
                    items.Add( it );
                }
            }
        }
        // The reported size counts only removable gems plus items, and is broadcast before
        // anything explodes.
        int num = gems.FindAll( go => go.GetComponent<Gem>().isRemovable() ).Count + items.Count;
        Messenger<int, int>.Broadcast("TotalChainSize", num, moves);

        gems.AddRange( touched );
        foreach( GameObject go in gems )
        {
            go.GetComponent<Gem>().ProcessExplode( false );
        }
        foreach( GameObject go in items )
        {
            ((IExplodable)go.GetComponent( typeof( IExplodable ) )).ProcessExplode( false );
        }
        // These are read by Update on the next frame, which sends MoveEnded and requests the
        // cluster scan.
        moveEndParam = moves + 1;
        moveEndPending = true;
        busyUntil = Time.time + 1.2f;
    }

    // rose smashes its neighbours, powered its row, super every gem of the linked colour
    private List<GameObject> poweredReach( GameObject go, List<GameObject> moveChain )
    {
        Gem gem = go.GetComponent<Gem>();
        float y = go.transform.position.y;
        if( gem.stage == "rose" )
        {
            return new List<GameObject>( GemPool.GetReachableGems( go, powerDistance, false ) );
        }
        if( gem.stage == "powered" )
        {
            // Every gem whose height is within pickRadius of this one, itself included.
            return GemPool.GetGems( true, "", "", true ).FindAll( g => Mathf.Abs( g.transform.position.y - y ) < pickRadius );
        }
        // A superball takes the colour of the first chain gem that is not a superball; a chain
        // made only of superballs clears nothing extra.
        GameObject linked = moveChain.Find( g => !g.GetComponent<Gem>().isSuperBall() );
        if( gem.isSuperBall() && linked != null )
        {
            return GemPool.GetGems( true, "", linked.GetComponent<Gem>().color, true );
        }
        return new List<GameObject>();
    }
}
