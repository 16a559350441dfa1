/*
 * Builds a level out of room prefabs and then manages what lives in it. spawnRooms grows a chain
 * of rooms from a start room, attaching each new room at an open door arrow, and seals exits that
 * lead nowhere with wall prefabs. It then places special, further ordinary and boss rooms at the
 * exits farthest from a computed bossPos. spawnRoom places each room, tests overlap against the
 * shared colMap grid, and fills the room with doors, flags, keys, bonuses and enemy spawn points
 * keyed by position. Update later turns nearby spawn points into enemies, and the objectMap and
 * deadMap registries back enemy, player and weapon spawning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A single instance is expected: Awake stores it in mapManager and logs an error when a second one
/// arrives, and the static fields below are shared by all code that reads them.
/// </summary>
public class MapManager : MonoBehaviour
{
    /// <summary>
    /// Chooses between two generation modes. When true, the start direction, room IDs and exit
    /// orderings are drawn at random and recorded in roomPreRanomRecord for the log at the end of
    /// spawnRooms. When false, they are read in order from one row of roomPreRandom.
    /// </summary>
    private bool makeRandomRooms = false;

    /// <summary>
    /// Parent of every object generated for the current map, so destroying it in removeRooms clears
    /// the whole level; the spawn methods return null while it is null.
    /// </summary>
    public static GameObject rootRoom;
    /// <summary>
    /// Points at whichever roomPoolN array spawnRooms selected; positive room types index into it.
    /// </summary>
    private GameObject[] roomPool;

    /// <summary>
    /// Filled only by SetupRoomPrefabLink and emptied again by Awake and CleanRoomPrefabLink, so
    /// values assigned in the Inspector are replaced before use.
    /// </summary>
    public GameObject[] roomPool1;
    public GameObject[] roomPool2;
    public GameObject[] roomPool3;
    public GameObject[] roomPool4;
    public GameObject[] roomPool5;
    public GameObject[] roomPool6;
    public GameObject[] roomPool7;
    public GameObject[] roomPool8;

    /// <summary>
    /// Player prefabs, indexed by skinID - 1 in spawnPlayer.
    /// </summary>
    public GameObject[] charList;
    /// <summary>
    /// Source of the wall and door prefabs; spawnRooms picks entries 0 and 5, 8 and 9, or 12 and 11
    /// depending on the map.
    /// </summary>
    public GameObject[] spawnList;
    /// <summary>
    /// Indexed directly by weapon type in spawnWeapon.
    /// </summary>
    public GameObject[] weaponList;
    /// <summary>
    /// Indexed by the enemy type IDs that spawnRoom stores in spawnerMap.
    /// </summary>
    public GameObject[] enemyList;
    /// <summary>
    /// Entry 0 is instantiated as flags, 2 as keys and 11 as the bonus pickup; spawnRndItem draws
    /// from entries 1, 3, 4 to 6, 7, 8 and 10.
    /// </summary>
    public GameObject[] itemList;
    public GameObject[] fxList;
    public GameObject[] bossRooms;
    public GameObject[] specialRooms;
    public GameObject[] startingRooms;
    /// <summary>
    /// Occupancy grid: keys are "x_z" cell coordinates on a 20-unit grid and values are the
    /// roomBound object covering that cell. paintMap writes it, canFit and getMap read it, and the
    /// first room to claim a cell keeps it.
    /// </summary>
    public static Hashtable colMap;
    /// <summary>
    /// roomBound objects keyed by their rounded centre "x_z".
    /// </summary>
    public Hashtable roomMap;
    /// <summary>
    /// Positions where a room was attached to an arrow or where two rooms' arrows coincide. The
    /// sealing passes treat an arrow as connected only if its position is here and the cell ahead
    /// of it is in colMap.
    /// </summary>
    public Hashtable doorMap;
    /// <summary>
    /// First doorArrow seen at each rounded position; a second arrow at the same spot turns that
    /// spot into a doorMap entry.
    /// </summary>
    public Hashtable arrowMap;
    /// <summary>
    /// Live objects by objectID. Entries can become null once Unity destroys the object, which
    /// cleanupObjectMap removes.
    /// </summary>
    public Hashtable objectMap;
    /// <summary>
    /// Pending enemy spawn points: key "ai_x_z", value the enemy type. initEnemy removes a key once
    /// its enemy exists.
    /// </summary>
    public Hashtable spawnerMap;
    public Hashtable blockSpawnMap;
    /// <summary>
    /// Flags placed by spawnRoom; getClosestFlagDist keeps new flags at least 39 units from these.
    /// </summary>
    public ArrayList flagList;
    /// <summary>
    /// Same keys as spawnerMap in insertion order, scanned round-robin by Update; entries whose key
    /// has left spawnerMap are dropped there.
    /// </summary>
    public ArrayList spawnerList;
    /// <summary>
    /// Open doorArrow transforms still waiting for a room. spawnRoom appends each new room's
    /// arrows, and the generation loops in spawnRooms consume from the front.
    /// </summary>
    public ArrayList genList;
    /// <summary>
    /// Queue of special room prefabs; spawnRoom places the head for type -2 and removes it only
    /// after the room fits.
    /// </summary>
    public ArrayList specialRoomSpawn;
    /// <summary>
    /// Queue of boss room prefabs, placed and removed the same way for type -1.
    /// </summary>
    public ArrayList bossRoomSpawn;
    /// <summary>
    /// IDs that spawn and spawnEnemy refuse to create again.
    /// </summary>
    public Hashtable deadMap;
    /// <summary>
    /// Positions where a wall was placed, keyed like doorMap; the value stored is the prefab and
    /// only the key is read. It is created in removeRooms, not Awake, so paintMap depends on
    /// spawnRooms calling removeRooms first.
    /// </summary>
    public Hashtable wallSolidMap;
    public static bool joinMap = false;
    /// <summary>
    /// Raised in Awake once the registries exist, before any map is generated.
    /// </summary>
    public static bool isReady = false;
    private static MapManager mapManager;
    /// <summary>
    /// spawnRoom reassigns this to the last doorArrow of each new room, which the special-room loop
    /// in spawnRooms relies on to chain rooms.
    /// </summary>
    public Transform exitArrow;
    /// <summary>
    /// Update converts spawn points only after 60 frames have passed since this frame.
    /// </summary>
    public static int joinFrame;
    /// <summary>
    /// Set after the first generation phase so the next room eligible for a flag gets one
    /// regardless of distance to other flags.
    /// </summary>
    private bool needsFlag = false;
    public static int frameCount;
    private int checkPointDist;
    /// <summary>
    /// Distance from bossPos of the arrow being built on, in 20-unit steps rounded up; spawnRoom
    /// reads it for doors, flags, keys and the enemy budget.
    /// </summary>
    private int dist;
    /// <summary>
    /// Type of the previously placed room; a door is only placed when it is 0 or more, so none
    /// follows a boss or special room.
    /// </summary>
    private int prevRoomType;
    /// <summary>
    /// Current index into roomPool during generation, advanced before each placement and wrapped
    /// back to 1 at the end of the pool.
    /// </summary>
    private int rndRoomID;
    /// <summary>
    /// Reset for every room: a single 20 percent roll allows at most one enemy of type 23 there.
    /// </summary>
    private int gnomeAllowance;
    /// <summary>
    /// Raised by each key placed and lowered by each door, so doors appear only once enough keys
    /// are out.
    /// </summary>
    private int doorAllowance;
    /// <summary>
    /// Largest dist seen while placing rooms; endRoom holds the room placed at that distance.
    /// </summary>
    private int highestDist;
    /// <summary>
    /// Round-robin cursor into spawnerList, carried across frames by Update.
    /// </summary>
    private int spawnerID = 0;

    public GameObject endRoom;

    /// <summary>
    /// Rooms still to place in the current phase; spawnRoom decrements it on every successful
    /// placement, including the start room.
    /// </summary>
    private int genRoomCount;

    /// <summary>
    /// Budget the current phase started with; spawnRoom compares genRoomCount to half of it when
    /// choosing key levels.
    /// </summary>
    private int maxRoomCount;

    public GameObject wallSolid;
    public GameObject door;

    /// <summary>
    /// Counts placed rooms; spawnRoom treats a count of 1 as the start room and gives it no
    /// enemies.
    /// </summary>
    private int spawnedRoomCount = 0;

    public GameObject startRoom;

    /// <summary>
    /// Where spawnPlayer puts new players, lifted onto the ground found below it.
    /// </summary>
    public static Vector3 defaultSpawnPos;

    /// <summary>
    /// spawn removes weak enemies that appear within 15 units of this point.
    /// </summary>
    public static Vector3 checkPointPos;
    /// <summary>
    /// Centre of the boss room bound; Update clears the stage when the player is within 10 units of
    /// it.
    /// </summary>
    public static Vector3 exitPos;

    /// <summary>
    /// Enemy IDs chosen per room by spawnRoom for stages 1 to 3 and reused by spawnEnemyRand, so
    /// they reflect the last room generated.
    /// </summary>
    private int enemyTypeSmall1 = 0;
    private int enemyTypeSmall2 = 0;
    private int enemyTypeSpawner = 0;
    private int enemyTypeBig = 0;

    /// <summary>
    /// Recorded generation scripts, indexed by mapID and then by row; spawnRooms picks one row and
    /// reads it with a single running cursor. Element 0 sets the start direction in steps of pi/4.
    /// Later values are consumed in the order the loops ask: room types for the first chain (-1
    /// places nothing), then, for each pass of the exit phase, one genList index per open arrow
    /// followed by a room type. The entry for map 11 is empty and is not read, because generation
    /// stops after its start room.
    /// </summary>
    int[][][] roomPreRandom = new int[][][]
    {
        new int[][]{
        },

        //1 - dust wings
        new int[][]{
            new int[]{7,2,3,-1,6,0,1,0,7,1,0,10,1,2,1,0,11,0,0,13,1,0,0,16},
            new int[]{7,3,-1,7,10,2,1,0,13,1,1,0,16,0,0,0,1,0,2,0,4},
            new int[]{3,1,2,4,2,0,0,5,2,0,0,6,0,1,0,9,1,1,0,12,0,1,0,13},
            new int[]{6,2,5,-1,9,0,1,0,11,1,0,13,2,1,0,14,1,5,0,1,0,0,0,16,0,0,0,1},
            new int[]{5,2,4,-1,8,0,0,0,11,1,0,13,1,1,0,16,0,1,0,1,0,2},
            new int[]{0,2,4,-1,7,0,0,0,8,2,1,0,11,0,0,12,1,1,0,15,0,17},
            new int[]{7,1,4,7,0,1,0,10,1,1,0,0,12,0,0,0,13,0,1,0,14,1,0,0,16,0,0,0,1},
        },

        //2 - wind
        new int[][]{
            new int[]{6,1,2,5,0,8,1,0,11,2,0,0,12,0,14,0,15},
            new int[]{5,1,3,5,0,7,1,0,8,0,0,10,0,0,13,0,16},
            new int[]{3,2,3,4,0,5,1,0,6,1,0,8,1,0,9,1,0,10},
            new int[]{5,2,4,7,0,8,1,0,11,1,0,0,12,0,15,0,18},
            new int[]{2,2,4,7,0,10,0,0,13,0,16,2,1,0,18,1,0,20,0,0,1},
            new int[]{1,3,4,5,0,6,0,0,7,0,0,9,0,0,12,0,13},
        },

        //3 - ice
        new int[][]{
            new int[]{4,3,6,7,0,10,1,1,3,2,0,0,13,0,14,2,0,0,1,1,0,0,4},
            new int[]{3,1,3,5,0,6,1,0,7,0,9,0,10,2,1,2,2,1,0,11},
            new int[]{5,2,3,6,0,9,0,12,1,0,1,0,13,0,14,0,0,0,1},
            new int[]{2,3,5,8,0,9,0,11,1,2,0,0,13,0,1,0,0,0,3},
            new int[]{6,1,2,3,0,6,0,0,7,0,9,0,11,1,0,1,0,13},
            new int[]{1,3,5,6,0,9,0,10,5,4,2,2,0,0,13,0,15,1,0,1},
        },

        //4 - paradise
        new int[][]{
            new int[]{2,3,5,8,-1,12,13,0,15,0,16,2,0,0,17,2,1,0,1,0,3,0,0,6},
            new int[]{2,2,4,5,-1,10,11,0,12,2,1,0,13,2,1,0,15,0,1,0,3,1,0,5,1,0,8,0,0,9},
            new int[]{0,3,5,8,-1,11,13,0,14,6,2,0,2,2,1,0,16,2,0,0,17,0,1,0,1,1,0,0,3,0,0,4,2,1,0,6},
            new int[]{2,1,4,7,9,12,0,13,2,0,0,14,4,4,0,3,1,0,0,15,0,16,0,0,0,17,1,0,0,1},
            new int[]{7,2,4,-1,9,12,13,0,15,0,16,2,1,0,1,0,2,0,3,1,0,5},
            new int[]{7,1,4,7,9,-1,11,0,14,3,4,0,1,2,0,0,17,2,0,0,1,0,4,2,0,0,6,0,1,0,8},
            new int[]{4,3,5,-1,8,10,12,0,15,0,17,2,0,0,1,0,2,0,3,0,0,4},
        },

        //5 - water
        new int[][]{
            new int[]{3,2,4,5,0,7,1,0,10,0,0,13,0,16,1,1,0,19},
            new int[]{1,2,4,7,0,8,1,0,11,0,0,0,13,0,15,0,18},
            new int[]{7,2,3,6,0,8,0,0,10,0,0,11,1,0,0,13,0,15},
            new int[]{5,3,6,8,0,11,1,0,0,13,0,14,0,15,0,16},
            new int[]{2,3,4,5,0,8,1,0,10,0,0,13,0,16,1,0,0,18},
            new int[]{7,2,4,6,0,8,0,0,11,2,1,0,12,0,14,0,16},
            new int[]{4,1,3,6,0,9,1,0,11,2,0,0,13,0,16,0,1,0,19},
        },

        //6 - jump
        new int[][]{
            new int[]{3,3,6,8,10,13,0,1,2,0,0,3,1,1,0,5,0,0,1,0,0,7,0,9,0,10,3,1,1,0,11},
            new int[]{2,1,4,6,8,9,0,12,0,0,1,0,0,0,3,2,2,1,0,4,0,1,0,5,0,1,2,0,0,6},
            new int[]{3,3,4,6,9,12,0,1,0,0,0,3,2,0,0,0,4,1,1,0,6,1,0,9,0,12},
            new int[]{5,1,4,6,9,11,0,13,0,1,2,1,0,3,3,0,0,0,4,0,1,0,5,3,1,0,0,0,6},
            new int[]{6,2,4,5,8,9,0,10,2,2,1,0,13,0,1,1,0,0,4,2,0,0,5,3,3,1,1,0,6},
            new int[]{3,2,3,4,7,8,0,11,4,4,1,1,0,0,13,3,1,1,2,0,0,1,0,0,0,2,0,0,0,0,5,3,2,1,1,0,6,1,0,8},
            new int[]{1,2,3,5,7,8,0,11,0,0,3,0,1,0,1,0,0,0,3,1,1,0,0,6,1,0,7,0,8},
            new int[]{4,1,3,5,6,8,0,9,0,12,1,0,1,2,1,0,2,2,0,0,5,0,1,0,8,2,0,0,0,10,2,0,1,0,13},
        },

        //7 - blocks
        new int[][]{
            new int[]{7,2,4,7,0,8,1,0,11,0,1,0,13,0,15,0,16},
            new int[]{2,3,5,7,0,9,1,0,11,2,0,0,14,0,15,0,17},
            new int[]{1,2,4,6,0,8,1,0,11,2,0,0,12,0,13,0,14},
            new int[]{6,1,3,4,0,7,1,0,10,0,0,11,1,0,0,12,0,13},
            new int[]{6,1,4,5,0,8,0,0,11,2,0,0,13,0,14,0,17},
            new int[]{3,1,3,6,0,9,1,0,10,1,0,12,0,0,14,0,15,0,16},
        },

        //8 - stone
        new int[][]{
            new int[]{4,1,3,6,9,10,11,0,0,12,1,0,13,1,0,15,1,0,1,0,0,4,0,1,0,7,0,9,0,10,0,13,1,0,1,0,15,1,0,1},
            new int[]{3,2,3,5,7,9,11,1,0,14,2,1,0,15,0,0,1,0,1,0,4,0,0,0,5,4,1,2,1,0,6,1,0,9},
            new int[]{2,3,4,6,8,11,14,1,0,1,1,0,0,2,0,2,0,0,3,0,2,0,0,6,0,0,9,0,11,1,1,0,14},
            new int[]{1,1,4,6,8,11,12,1,0,14,1,0,0,1,0,0,0,3,3,2,1,0,5,2,1,1,0,0,6,0,0,7,0,9},
            new int[]{5,2,4,7,8,9,10,1,0,12,2,0,0,0,13,2,1,1,0,14,0,1,0,1,1,1,0,4,2,0,0,5,3,2,0,1,0,6},
        },

        new int[][]{
            new int[]{1,1,2,3,0,4,0,5,0,6,0,7},
            new int[]{2,9,10,1,0,2,0,3,0,4,0,5},
            new int[]{0,1,2,3,0,4,0,5,0,6,0,7},
            new int[]{7,9,10,1,0,2,0,3,0,4,0,5},
            new int[]{2,9,10,1,0,2,0,3,0,4,0,5},
            new int[]{6,3,4,5,0,6,0,7,0,8,0,9},
        },
        new int[][]{
            new int[]{1,1,0,2,0,3},
            new int[]{4,4,0,5,0,1},
            new int[]{5,1,0,2,0,3},
            new int[]{6,4,0,5,0,1},
            new int[]{5,1,0,2,0,3},
            new int[]{4,3,0,4,0,5},
        },
        new int[][]{
        }
    };

    /// <summary>
    /// One accumulating text per mapID in the literal form of roomPreRandom rows; random mode
    /// appends to it and every spawnRooms call logs all of them.
    /// </summary>
    private string[] roomlists = new string[12];

    /// <summary>
    /// Creates the registries, then claims the singleton slot; a second instance logs an error and
    /// still replaces the first.
    /// </summary>
    private void Awake()
    {
        // the order of load matters!
        blockSpawnMap = new Hashtable();
        arrowMap = new Hashtable();
        doorMap = new Hashtable();
        roomMap = new Hashtable();
        colMap = new Hashtable();
        objectMap = new Hashtable();
        spawnerMap = new Hashtable();
        spawnerList = new ArrayList();
        flagList = new ArrayList();
        deadMap = new Hashtable();

        if (mapManager != null)
        {
            Debug.LogError("error on mapManager ");
        }

        mapManager = this;

        isReady = true;

        // Room pools start empty; SetupRoomPrefabLink loads them per map on demand.
        roomPool1 = new GameObject[] { };
        roomPool2 = new GameObject[] { };
        roomPool3 = new GameObject[] { };
        roomPool4 = new GameObject[] { };
        roomPool5 = new GameObject[] { };
        roomPool6 = new GameObject[] { };
        roomPool7 = new GameObject[] { };
        roomPool8 = new GameObject[] { };
    }

    /// <summary>
    /// Releases the prefabs of every pool before new ones are loaded. Each entry is passed to
    /// Resources.UnloadAsset, and an asset listed twice in a pool is passed once per occurrence.
    /// The arrays are then reset to empty, so roomPool can no longer reach old prefabs.
    /// </summary>
    private void CleanRoomPrefabLink()
    {
        print("CleanRoomPrefabLink");
        for (int i = 0; i < roomPool1.Length; i++)
            Resources.UnloadAsset(roomPool1[i]);
        for (int i = 0; i < roomPool2.Length; i++)
            Resources.UnloadAsset(roomPool2[i]);
        for (int i = 0; i < roomPool3.Length; i++)
            Resources.UnloadAsset(roomPool3[i]);
        for (int i = 0; i < roomPool4.Length; i++)
            Resources.UnloadAsset(roomPool4[i]);
        for (int i = 0; i < roomPool5.Length; i++)
            Resources.UnloadAsset(roomPool5[i]);
        for (int i = 0; i < roomPool6.Length; i++)
            Resources.UnloadAsset(roomPool6[i]);
        for (int i = 0; i < roomPool7.Length; i++)
            Resources.UnloadAsset(roomPool7[i]);
        for (int i = 0; i < roomPool8.Length; i++)
            Resources.UnloadAsset(roomPool8[i]);

        roomPool1 = new GameObject[] { };
        roomPool2 = new GameObject[] { };
        roomPool3 = new GameObject[] { };
        roomPool4 = new GameObject[] { };
        roomPool5 = new GameObject[] { };
        roomPool6 = new GameObject[] { };
        roomPool7 = new GameObject[] { };
        roomPool8 = new GameObject[] { };

        // Runs last, after every array reference has been dropped, so unreferenced assets can be
        // released.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads one pool from Resources by name. Names repeat within a pool, so several indices refer
    /// to the same prefab. roomPreRandom rows and rndRoomID are indices into these arrays, so
    /// reordering entries changes every recorded layout. Pools 4 to 7 reuse room3 prefabs, and
    /// values other than 1 to 7 leave all pools unchanged.
    /// </summary>
    private void SetupRoomPrefabLink(int RoomPool)
    {
        switch (RoomPool)
        {
            case 1:
                roomPool1 = new GameObject[18]
                {
                    (GameObject)Resources.Load("room1_0"),
                    (GameObject)Resources.Load("room1_1"),
                    (GameObject)Resources.Load("room1_2"),
                    (GameObject)Resources.Load("room1_3"),
                    (GameObject)Resources.Load("room1_4"),
                    (GameObject)Resources.Load("room1_5"),
                    (GameObject)Resources.Load("room1_6"),
                    (GameObject)Resources.Load("room1_7"),
                    (GameObject)Resources.Load("room1_8"),
                    (GameObject)Resources.Load("room1_9"),
                    (GameObject)Resources.Load("room1_10"),
                    (GameObject)Resources.Load("room1_3"),
                    (GameObject)Resources.Load("room1_4"),
                    (GameObject)Resources.Load("room1_5"),
                    (GameObject)Resources.Load("room1_12"),
                    (GameObject)Resources.Load("room1_1"),
                    (GameObject)Resources.Load("room1_8"),
                    (GameObject)Resources.Load("room1_9"),
                };
                break;
            case 2:
                roomPool2 = new GameObject[21]
                {
                    (GameObject)Resources.Load("room2_0"),
                    (GameObject)Resources.Load("room2_1"),
                    (GameObject)Resources.Load("room2_2"),
                    (GameObject)Resources.Load("room2_3"),
                    (GameObject)Resources.Load("room2_4"),
                    (GameObject)Resources.Load("room2_5"),
                    (GameObject)Resources.Load("room2_6"),
                    (GameObject)Resources.Load("room2_7"),
                    (GameObject)Resources.Load("room2_8"),
                    (GameObject)Resources.Load("room2_9"),
                    (GameObject)Resources.Load("room2_10"),
                    (GameObject)Resources.Load("room2_4"),
                    (GameObject)Resources.Load("room2_11"),
                    (GameObject)Resources.Load("room2_12"),
                    (GameObject)Resources.Load("room2_13"),
                    (GameObject)Resources.Load("room2_14"),
                    (GameObject)Resources.Load("room2_15"),
                    (GameObject)Resources.Load("room2_16"),
                    (GameObject)Resources.Load("room2_3"),
                    (GameObject)Resources.Load("room2_4"),
                    (GameObject)Resources.Load("room2_10")
                };
                break;
            case 3:
                roomPool3 = new GameObject[16]
                {
                    (GameObject) Resources.Load("room3_0"),
                    (GameObject) Resources.Load("room3_1"),
                    (GameObject) Resources.Load("room3_2"),
                    (GameObject) Resources.Load("room3_3"),
                    (GameObject) Resources.Load("room3_4"),
                    (GameObject) Resources.Load("room3_5"),
                    (GameObject) Resources.Load("room3_6"),
                    (GameObject) Resources.Load("room3_7"),
                    (GameObject) Resources.Load("room3_8"),
                    (GameObject) Resources.Load("room3_9"),
                    (GameObject) Resources.Load("room3_lake"),
                    (GameObject) Resources.Load("room3_waterfall"),
                    (GameObject) Resources.Load("room3_bridge"),
                    (GameObject) Resources.Load("room3_10"),
                    (GameObject) Resources.Load("room3_13"),
                    (GameObject) Resources.Load("room3_14")
                };
                break;
            case 4:
                roomPool4 = new GameObject[14]
                {
                    (GameObject) Resources.Load("room3_0"),
                    (GameObject) Resources.Load("room3_1"),
                    (GameObject) Resources.Load("room3_2"),
                    (GameObject) Resources.Load("room3_3"),
                    (GameObject) Resources.Load("room3_4"),
                    (GameObject) Resources.Load("room3_5"),
                    (GameObject) Resources.Load("room3_6"),
                    (GameObject) Resources.Load("room3_7"),
                    (GameObject) Resources.Load("room3_8"),
                    (GameObject) Resources.Load("room3_9"),
                    (GameObject) Resources.Load("room3_ruins"),
                    (GameObject) Resources.Load("room3_lake"),
                    (GameObject) Resources.Load("room3_camp"),
                    (GameObject) Resources.Load("room3_graveyard")
                };
                break;
            case 5:
                roomPool5 = new GameObject[16]
                {
                    (GameObject) Resources.Load("room3_0"),
                    (GameObject) Resources.Load("room3_1"),
                    (GameObject) Resources.Load("room3_2"),
                    (GameObject) Resources.Load("room3_3"),
                    (GameObject) Resources.Load("room3_4"),
                    (GameObject) Resources.Load("room3_5"),
                    (GameObject) Resources.Load("room3_6"),
                    (GameObject) Resources.Load("room3_7"),
                    (GameObject) Resources.Load("room3_8"),
                    (GameObject) Resources.Load("room3_9"),
                    (GameObject) Resources.Load("room3_11"),
                    (GameObject) Resources.Load("room3_12"),
                    (GameObject) Resources.Load("room3_waterfall"),
                    (GameObject) Resources.Load("room3_bridge"),
                    (GameObject) Resources.Load("room3_13"),
                    (GameObject) Resources.Load("room3_14")
                };
                break;
            case 6:
                roomPool6 = new GameObject[12]
                {
                    (GameObject)Resources.Load("room3_0"),
                    (GameObject)Resources.Load("room3_1"),
                    (GameObject)Resources.Load("room3_2"),
                    (GameObject)Resources.Load("room3_3"),
                    (GameObject)Resources.Load("room3_4"),
                    (GameObject)Resources.Load("room3_5"),
                    (GameObject)Resources.Load("room3_6"),
                    (GameObject)Resources.Load("room3_7"),
                    (GameObject)Resources.Load("room3_8"),
                    (GameObject)Resources.Load("room3_9"),
                    (GameObject)Resources.Load("room3_10"),
                    (GameObject)Resources.Load("room3_11")
                };
                break;
            case 7:
                roomPool7 = new GameObject[6]
                {
                    (GameObject) Resources.Load("room3_2"),
                    (GameObject) Resources.Load("room3_3"),
                    (GameObject) Resources.Load("room3_4"),
                    (GameObject) Resources.Load("room3_3"),
                    (GameObject) Resources.Load("room3_2"),
                    (GameObject) Resources.Load("room3_4")
                };
                break;
        }
    }

    /// <summary>
    /// Returns the instance registered in Awake, or null before any Awake has run.
    /// </summary>
    public static MapManager GetInstance()
    {
        return mapManager;
    }

    /// <summary>
    /// Resets every per-map registry, including the corpse list and GameUI's boss lists, and is
    /// where wallSolidMap is created. It then destroys the previous root so all generated children
    /// go with it. spawnRooms calls this after choosing prefabs and before placing the start room.
    /// </summary>
    public void removeRooms()
    {
        Corpse.corpseList = new ArrayList();
        arrowMap = new Hashtable();
        doorMap = new Hashtable();
        roomMap = new Hashtable();
        colMap = new Hashtable();
        objectMap = new Hashtable();
        spawnerMap = new Hashtable();
        wallSolidMap = new Hashtable();
        flagList = new ArrayList();
        spawnerList = new ArrayList();
        deadMap = new Hashtable();
        GameUI.midBossList = new ArrayList();
        GameUI.bossList = new ArrayList();
        // Destroy takes effect at the end of the frame, while rootRoom is nulled at once, so
        // spawnRooms builds its new root as a separate object.
        if (rootRoom != null)
			Destroy(rootRoom);
        rootRoom = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Generates the whole map in phases: start room, a first chain of ordinary rooms, a special
    /// room at the farthest open exit, a second chain of rooms, then the boss room at the farthest
    /// exit left. After each phase, open arrows that do not lead into another room are sealed with
    /// wall prefabs. In table mode every choice comes from one roomPreRandom row, read with a
    /// single cursor.
    /// </summary>
    public void spawnRooms()
    {
        GameUI.startTime = (int) (Time.time * 1000);
        GameUI.keyCountTotalInMap = 0;
		GameUI.enermyKills = 0;
        // Each map has its own exit room; map 11's only room stands at the origin.
        exitPos = Vector3.zero;

        stageClear.coins = 0;
        stageClear.kills = 0;

        // Every choice made in random mode is appended here so it can be printed as a new
        // roomPreRandom row.
        ArrayList roomPreRanomRecord = new ArrayList();
        int roomPreRanomListID = 0;
        // Table mode picks one row of this map's entry using UnityEngine.Random, not Common's map
        // RNG.
        if (!makeRandomRooms)
            roomPreRanomListID = UnityEngine.Random.Range(0, roomPreRandom[GameUI.mapID].Length);
        // Single read cursor into the chosen row. Every phase below advances it, including on
        // failed placements, so the reads must happen in exactly this order.
        int roomPreRandomIDCount = 0;
        // Both map RNG setters run before any Common.RndMap call below, including those made
        // inside spawnRoom.
        Common.setRndID(Common.mapRndID);
        Common.setRndIDMap(Common.mapRndID);

        // Old pools are released before the branches below load the pools this map needs.
        CleanRoomPrefabLink();
        bossRoomSpawn = new ArrayList();
        specialRoomSpawn = new ArrayList();

        // Maps 1, 4 and 11 keep these wall and door prefabs; the other branches swap in their own.
        wallSolid = spawnList[0];
        door = spawnList[5];
        rndRoomID = 0;
        spawnedRoomCount = 0;

        // Each branch below overrides this for maps 1 to 11, so the formula only applies to other
        // IDs; map 3 would get 10 + 27 = 37 here before its branch sets 9.
        int totalRoomCount = 10 + Mathf.CeilToInt(GameUI.mapID * 9);
        int keyafterMaxRoomCount = (int)Mathf.RoundToInt(totalRoomCount * 0.12f);

        // Each branch sets the stage, start room, pool and the special and boss queues. roomPool
        // is assigned after SetupRoomPrefabLink because it copies the array reference held at that
        // moment.
        if (GameUI.mapID == 1)
        {
            GameUI.stageID = 1;
            startRoom = startingRooms[0];
            SetupRoomPrefabLink(1);
            roomPool = roomPool1;
            totalRoomCount = 9;
            specialRoomSpawn.Add(specialRooms[0]);
            bossRoomSpawn.Add(bossRooms[0]);
        }
        else if (GameUI.mapID == 2 || GameUI.mapID == 5 || GameUI.mapID == 7)
        {
            totalRoomCount = 9;
            GameUI.stageID = 2;
            SetupRoomPrefabLink(2);
            roomPool = roomPool2;
            wallSolid = spawnList[8];
            door = spawnList[9];
            keyafterMaxRoomCount = (int)Mathf.RoundToInt(totalRoomCount * 0.12f);
            startRoom = startingRooms[2];
            if (GameUI.mapID == 2)
            {
                specialRoomSpawn.Add(specialRooms[3]);
                bossRoomSpawn.Add(bossRooms[1]);
            }

            if (GameUI.mapID == 5)
            {
                specialRoomSpawn.Add(specialRooms[5]);
                bossRoomSpawn.Add(specialRooms[6]);
            }

            if (GameUI.mapID == 7)
            {
                specialRoomSpawn.Add(specialRooms[4]);
                bossRoomSpawn.Add(bossRooms[2]);
            }
            
        }
        else if (GameUI.mapID == 4)
        {
            GameUI.stageID = 1;
            SetupRoomPrefabLink(1);
            roomPool = roomPool1;
            totalRoomCount = 12;
            startRoom = startingRooms[1];
            specialRoomSpawn.Add(specialRooms[1]);
            bossRoomSpawn.Add(specialRooms[2]);
        }
        else if (GameUI.mapID == 3 ||
            GameUI.mapID == 6 ||
            GameUI.mapID == 8)
        {
            if (GameUI.mapID == 3)
                totalRoomCount = 9;
            if (GameUI.mapID == 6)
                totalRoomCount = 12;
            if (GameUI.mapID == 8)
                totalRoomCount = 14;
            GameUI.stageID = 3;
            SetupRoomPrefabLink(3);
            roomPool = roomPool3;
            wallSolid = spawnList[12];
            door = spawnList[11];
            keyafterMaxRoomCount = (int)Mathf.RoundToInt(totalRoomCount * 0.12f);
            startRoom = startingRooms[5];
            if (GameUI.mapID == 3)
            {
                specialRoomSpawn.Add(specialRooms[8]);
                bossRoomSpawn.Add(bossRooms[3]);
            }
                
            if (GameUI.mapID == 6)
            {
                // Map 6 loads pool 4 after pool 3 and repoints roomPool, so its ordinary rooms
                // come from pool 4.
                SetupRoomPrefabLink(4);
                roomPool = roomPool4;
                specialRoomSpawn.Add(specialRooms[9]);
                bossRoomSpawn.Add(bossRooms[4]);
                startRoom = startingRooms[6];
            }
            if (GameUI.mapID == 8)
            {
                SetupRoomPrefabLink(5);
                roomPool = roomPool5;
                specialRoomSpawn.Add(specialRooms[10]);
                specialRoomSpawn.Add(specialRooms[11]);
                bossRoomSpawn.Add(bossRooms[5]);
                startRoom = startingRooms[7];
            }
        }
        else if (GameUI.mapID == 9)
        {
            GameUI.stageID = 4;
            SetupRoomPrefabLink(6);
            roomPool = roomPool6;
            totalRoomCount = 7;
            startRoom = startingRooms[8];
            wallSolid = spawnList[8];
            door = spawnList[9];
            keyafterMaxRoomCount = 0;
            // Map 9 uses the first prefab of its own pool as its special room.
            specialRoomSpawn.Add(roomPool6[0]);
            bossRoomSpawn.Add(specialRooms[12]);
        }
        else if (GameUI.mapID == 10)
        {
            GameUI.stageID = 4;
            SetupRoomPrefabLink(7);
            roomPool = roomPool7;
            totalRoomCount = 4;
            startRoom = startingRooms[9];
            wallSolid = spawnList[8];
            door = spawnList[9];
            keyafterMaxRoomCount = 0;
            // Map 10 uses the second prefab of its pool as its special room.
            specialRoomSpawn.Add(roomPool7[1]);
            bossRoomSpawn.Add(bossRooms[6]);
        }
        else if (GameUI.mapID == 11)
        {
            GameUI.stageID = 4;
            SetupRoomPrefabLink(1);
            roomPool = roomPool1;
            totalRoomCount = 2;
            keyafterMaxRoomCount = 0;
            // Map 11 builds only this room, placed as the start room, and spawnRooms returns right
            // after it.
            startRoom = bossRooms[7];
        }

        // stageID - 1 indexes the camera's per-stage wallpaper and effect objects, so every branch
        // above must have set stageID by this point.
        if (MyCamera.getInstance().wallPaper[GameUI.stageID - 1])
        {
            MyCamera.getInstance().wallPaper[GameUI.stageID - 1]
                .GetComponent<SpriteRenderer>().enabled = true;
        }

        // Effects are enabled only at quality levels above 0 and not on map 6.
        if (MyCamera.getInstance().fxList[GameUI.stageID - 1]
            && (GameUI.mapID != 6)
            && (GameUI.qualityLevel > 0))
        {
            MyCamera.getInstance().fxList[GameUI.stageID - 1].SetActive(true);
        }

        // Clearing happens after prefab selection but before the new root exists; colMap, doorMap
        // and wallSolidMap must be empty here, or canFit and the sealing checks would see the
        // previous map.
        removeRooms();

        genList = new ArrayList();

        rootRoom = new GameObject();
        rootRoom.name = "MAP";
        rootRoom.isStatic = true;

        // room data
        doorAllowance = 0;
        highestDist = 0;
        endRoom = null;

        // Budget for the first chain. Mathf.RoundToInt rounds halves to even, so 9 rooms give 4,
        // and the start room placed next already uses one of them.
        genRoomCount = maxRoomCount = Mathf.RoundToInt(totalRoomCount * 0.5f);

        checkPointDist = 4;

        // dist 0 keeps the start room's own position out of doorMap and gives it no enemy budget.
        dist = 0;
        // Start room at (0, -10) with yaw 0; its doorArrows become the first entries of genList.
        spawnRoom(0, -10, 0, 0);
        if (GameUI.mapID == 11)
            return;

        // Stage 4 steps through the pool one entry at a time from a random start instead of
        // skipping ahead.
        if (GameUI.stageID == 4)
        {
            rndRoomID = Common.RndMap(roomPool.Length);
        }

        //normal rooms
        var f = 0;
        float angle;
        // The start value picks one of eight directions in 45-degree steps.
        if (makeRandomRooms)
        {
            var randomStart = Common.RndMap(8);
            roomPreRanomRecord.Add(randomStart);
            angle = randomStart * 3.1415927f / 4;
        }
        else
        {
            int randomStart = roomPreRandom[GameUI.mapID][roomPreRanomListID][roomPreRandomIDCount++];
            angle = randomStart * 3.1415927f / 4;
        }
        
        // bossPos is only a target for distance measurements: the base offset depends on map and
        // stage, then it is pushed 100 units along the chosen angle. With start value 2 the angle
        // is pi/2, sin gives 1 and cos about 0, so the default 50 yields about (-100, 0, 50).
        var bossPos = Vector3.forward * 50;
        if (GameUI.mapID == 1)
            bossPos = Vector3.forward * 70;
        if (GameUI.stageID == 2)
            bossPos = Vector3.forward * 30;
        if (GameUI.stageID == 3)
            bossPos = Vector3.forward * 20;

        bossPos.x -= Mathf.Sin(angle) * 100;
        bossPos.z -= Mathf.Cos(angle) * 100;
        var wayList = new ArrayList();
        // First chain: each pass takes the oldest open arrow and tries a room there. On failure
        // all arrows go back with the tried one moved to the end; on success only the new room's
        // arrows remain open. The loop ends when the budget is spent, no arrows remain, or after
        // 302 passes.
        while (genRoomCount > 0)
        {
            if (genList.Count == 0)
            {
                print("genList.Count == 0");
                break;
            }

            print("add room");
            var genTarget = (Transform)genList[0];
            var newRoom = (GameObject)null;
            genList.RemoveAt(0);
            // Distance in 20-unit steps rounded up, so 45 units gives ceil(2.25) = 3.
            dist = Mathf.CeilToInt(Common.getDist3(genTarget.position, bossPos) / 20f);
            // Outside stage 4 this calls Common.RndMap even in table mode, before the table value
            // replaces rndRoomID.
            if (GameUI.stageID == 4)
                rndRoomID++;
            else
                rndRoomID = rndRoomID + 1 + Common.RndMap(3);

            // Wrapping goes to 1, not 0.
            if (rndRoomID > roomPool.Length - 1)
            {
                rndRoomID = 1;
            }

            // The other open arrows are set aside, so genList afterwards holds only the arrows
            // spawnRoom adds for the new room.
            wayList.Clear();
            wayList.AddRange(genList);
            genList.Clear();

            if (makeRandomRooms)
                roomPreRanomRecord.Add(rndRoomID);
            else
            {
                rndRoomID = roomPreRandom[GameUI.mapID][roomPreRanomListID][roomPreRandomIDCount++];
            }

            // A table value of -1 skips this arrow without calling spawnRoom, and the branch below
            // treats it like a room that did not fit.
            if (rndRoomID != -1)
                newRoom = spawnRoom(genTarget.position.x, genTarget.position.z, genTarget.eulerAngles.y, rndRoomID);
            if (newRoom == null)
            {
                if (makeRandomRooms)
                {
                    roomPreRanomRecord.RemoveAt(roomPreRanomRecord.Count - 1);
                    roomPreRanomRecord.Add(-1);
                }
                
                // The tried arrow goes to the back, so the next pass tries the next arrow in line.
                genList.AddRange(wayList);
                genList.Add(genTarget);
            }
            else
            {
                // let dead end path all have walls

                for (var i = 0; i < wayList.Count; i++)
                {
                    // Once a room is placed, every other pending arrow is sealed unless a room was
                    // already attached there (doorMap) and the cell 10 units ahead along its
                    // facing is occupied (colMap). Facing uses sin for x and cos for z, so an
                    // arrow at (20, 0) with yaw 90 checks the cell key "30_0".
                    genTarget = (Transform)wayList[i];
                    var genTargetPosX = Mathf.RoundToInt(genTarget.position.x);
                    var genTargetPosZ = Mathf.RoundToInt(genTarget.position.z);

                    var dirTarget = genTarget.eulerAngles.y / 180f * Mathf.PI;
                    var wayPosX = genTargetPosX + Mathf.RoundToInt(Mathf.Sin(dirTarget) * 10);
                    var wayPosZ = genTargetPosZ + Mathf.RoundToInt(Mathf.Cos(dirTarget) * 10);

                    if (!doorMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ) ||
                        !colMap.ContainsKey(wayPosX + "_" + wayPosZ))
                    {
                        if (doorMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ))
                        {
                            // A sealed arrow is no longer a doorway, so its doorMap entry is
                            // dropped.
                            doorMap.Remove(genTargetPosX + "_" + genTargetPosZ);
                        }
                        // The wall stands at the arrow's position with the arrow's yaw, under the
                        // map root.
                        GameObject go = (GameObject) Instantiate (wallSolid, new Vector3 (genTarget.transform.position.x, 0, genTarget.transform.position.z), Quaternion.identity);
                        if(!wallSolidMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ))///added 2017.11.20  for wallPosition saving--
                        {
                            wallSolidMap.Add(genTargetPosX + "_" + genTargetPosZ, wallSolid);
                        }
                        go.transform.SetParent (rootRoom.transform);
						go.transform.localEulerAngles = new Vector3(0, genTarget.transform.eulerAngles.y, 0);
                    }
                }

                wayList.Clear ();
            }

            // Caps the loop at 302 passes even if budget and arrows remain.
            if (f++ > 300)
            {
                print("break loop!");
                break;
            }
        }

        // let not connected path all have walls
        wayList = new ArrayList ();
        // Second sealing pass: the remaining arrows are moved into wayList farthest from bossPos
        // first, by repeatedly selecting the largest distance.
        var tempListCount = genList.Count;
        for(var i = 0; i < tempListCount; i++)
        {
            var tempDist = 0.0f;
            var tempID = -1;
            for (var j = 0; j < genList.Count; j++)
            {
                var tempTransform = (Transform)genList [j];
                var dist = Common.getDist3 (tempTransform.position, bossPos);
                if (dist > tempDist) {
                    tempID = j;
                    tempDist = dist;
                }
            }

            if (tempID >= 0) {
                wayList.Add (genList [tempID]);
                genList.RemoveAt (tempID);
            }
        }

        needsFlag = true;
        if (wayList.Count > 0)
        {
            // The farthest arrow becomes the special room's site and is taken out of wayList so
            // the pass below does not seal it.
            exitArrow = (Transform)wayList[0];
            if (specialRoomSpawn.Count > 0)
                wayList.RemoveAt(0);

            f = 0;
            // After each successful placement spawnRoom points exitArrow at the new room's last
            // arrow, so with two queued special rooms (map 8) the second is tried against the
            // first. After 12 attempts the current exitArrow is put back into wayList.
            while (specialRoomSpawn.Count > 0)
            {
                var transformGenTarget = exitArrow;
                spawnRoom(transformGenTarget.position.x, transformGenTarget.position.z, transformGenTarget.eulerAngles.y, -2);
                if (f++ > 10)
                {
                    wayList.Add(exitArrow);
                    break;
                }
            }
        }

        for(var i = 0; i < wayList.Count; i++) {
            var genTarget = (Transform)wayList[i];
            var genTargetPosX = Mathf.RoundToInt (genTarget.position.x);
            var genTargetPosZ = Mathf.RoundToInt (genTarget.position.z);
            var dirTarget = genTarget.eulerAngles.y / 180f * Mathf.PI;
            var wayPosX = genTargetPosX + Mathf.RoundToInt (Mathf.Sin (dirTarget) * 10);
            var wayPosZ = genTargetPosZ + Mathf.RoundToInt (Mathf.Cos (dirTarget) * 10);

            // Special rooms still queued are tried at the remaining arrows, farthest first; once
            // the queue is empty, the arrows are sealed by the same rule as above.
            if (specialRoomSpawn.Count > 0) {
                spawnRoom (genTarget.position.x, genTarget.position.z, genTarget.eulerAngles.y, -2);
            } else if (!doorMap.ContainsKey (genTargetPosX + "_" + genTargetPosZ) ||
                     !colMap.ContainsKey (wayPosX + "_" + wayPosZ)) {
                if (doorMap.ContainsKey (genTargetPosX + "_" + genTargetPosZ)) {
                    doorMap.Remove (genTargetPosX + "_" + genTargetPosZ);
                }

                GameObject go = (GameObject) Instantiate (wallSolid, new Vector3 (genTarget.transform.position.x, 0, genTarget.transform.position.z), Quaternion.identity);
                if(!wallSolidMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ))///added 2017.11.20  for wallPosition saving--
                {
                    wallSolidMap.Add(genTargetPosX + "_" + genTargetPosZ, wallSolid);
                }
                go.transform.SetParent (rootRoom.transform);
				go.transform.localEulerAngles = new Vector3(0, genTarget.transform.eulerAngles.y, 0);
            }
        }


        // exitRoom
        genRoomCount = maxRoomCount = Mathf.CeilToInt(totalRoomCount * 0.5f);
        f = 0;
        // Second chain. Its budget uses CeilToInt, so 9 rooms give 5 here against 4 in the first
        // phase. It grows from the arrows spawnRoom added after the sort emptied genList, such as
        // those of the special room.
        while (genRoomCount > 0)
        {
            if (genList.Count == 0) {
                break;
            }

            var newGenList = new ArrayList();
            // Before each pick all open arrows are reordered. Random mode draws a permutation and
            // records each drawn index. Table mode reads one index per arrow, each into the list
            // that remains, so a value must be below the count left at that read.
            if (makeRandomRooms)
            {
                while (genList.Count != 0)
                {
                    var rndTargetPosID = UnityEngine.Random.Range(0, genList.Count);
                    roomPreRanomRecord.Add(rndTargetPosID);
                    newGenList.Add(genList[rndTargetPosID]);
                    genList.RemoveAt(rndTargetPosID);
                }
                genList = newGenList;
            }
            else
            {
                while (genList.Count != 0)
                {
                    var rndTargetPosID = roomPreRandom[GameUI.mapID][roomPreRanomListID][roomPreRandomIDCount];
                    newGenList.Add(genList[rndTargetPosID]);
                    genList.RemoveAt(rndTargetPosID);
                    roomPreRandomIDCount++;
                }
                genList = newGenList;
            }

            var genTarget = (Transform)genList[0];
            var tempRoom = (GameObject)null;
            genList.RemoveAt(0);
            dist = Mathf.CeilToInt(Common.getDist3(genTarget.position, bossPos) / 20f);

            if (GameUI.stageID == 4)
                rndRoomID++;
            else
                rndRoomID = rndRoomID + 1 + Common.RndMap(3);

            if (rndRoomID > roomPool.Length - 1)
            {
                rndRoomID = 1;
            }

            if (makeRandomRooms)
                roomPreRanomRecord.Add(rndRoomID);
            else
            {
                // In table mode the room type follows the ordering indices in the same row.
                rndRoomID = roomPreRandom[GameUI.mapID][roomPreRanomListID][roomPreRandomIDCount];
                roomPreRandomIDCount++;
            }

            wayList.Clear();
            wayList.AddRange(genList);
            genList.Clear();

            // Unlike the first chain there is no -1 check here: a table value of -1 or -2 reaches
            // spawnRoom and places the head of the boss or special queue.
            tempRoom = spawnRoom(genTarget.position.x, genTarget.position.z, genTarget.eulerAngles.y, rndRoomID);
            if (tempRoom == null)
            {
                // The failed arrow is moved to the end; the next pass reorders the list again
                // anyway.
                genList.AddRange(wayList);
                genList.Add(genTarget);
            }
            else
            {
                // let dead end path all have walls
                for (var i = 0; i < wayList.Count; i++)
                {
                    // Same sealing rule as in the first chain; wayList is refilled at the top of
                    // the next pass.
                    genTarget = (Transform)wayList[i];
                    var genTargetPosX = Mathf.RoundToInt(genTarget.position.x);
                    var genTargetPosZ = Mathf.RoundToInt(genTarget.position.z);

                    var dirTarget = genTarget.eulerAngles.y / 180f * Mathf.PI;
                    var wayPosX = genTargetPosX + Mathf.RoundToInt(Mathf.Sin(dirTarget) * 10);
                    var wayPosZ = genTargetPosZ + Mathf.RoundToInt(Mathf.Cos(dirTarget) * 10);

                    if (!doorMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ) ||
                        !colMap.ContainsKey(wayPosX + "_" + wayPosZ))
                    {
                        if (doorMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ))
                        {
                            doorMap.Remove(genTargetPosX + "_" + genTargetPosZ);
                        }
                        GameObject go = (GameObject) Instantiate (wallSolid, new Vector3 (genTarget.transform.position.x, 0, genTarget.transform.position.z), Quaternion.identity);
                        if(!wallSolidMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ))///added 2017.11.20 for wallPosition saving--
                        {
                            wallSolidMap.Add(genTargetPosX + "_" + genTargetPosZ, wallSolid);
                        }
                        go.transform.SetParent (rootRoom.transform);
						go.transform.localEulerAngles = new Vector3(0, genTarget.transform.eulerAngles.y, 0);
                    }
                }

                
            }

            // Caps the second chain at 302 passes.
            if (f++ > 300)
            {
                print("break loop!");
                break;
            }
        }

        // let not connected path all have walls
        wayList = new ArrayList();
        // Final ordering of the leftover arrows, farthest from bossPos first, as in the earlier
        // sort.
        tempListCount = genList.Count;
        for (var i = 0; i < tempListCount; i++)
        {
            var tempDist = 0.0f;
            var tempID = -1;
            for (var j = 0; j < genList.Count; j++)
            {
                var tempTransform = (Transform)genList[j];
                var dist = Common.getDist3(tempTransform.position, bossPos);
                if (dist > tempDist)
                {
                    tempID = j;
                    tempDist = dist;
                }
            }

            if (tempID >= 0)
            {
                wayList.Add(genList[tempID]);
                genList.RemoveAt(tempID);
            }
        }

        for (var i = 0; i < wayList.Count; i++)
        {
            var genTarget = (Transform)wayList[i];
            var genTargetPosX = Mathf.RoundToInt(genTarget.position.x);
            var genTargetPosZ = Mathf.RoundToInt(genTarget.position.z);
            var dirTarget = genTarget.eulerAngles.y / 180f * Mathf.PI;
            var wayPosX = genTargetPosX + Mathf.RoundToInt(Mathf.Sin(dirTarget) * 10);
            var wayPosZ = genTargetPosZ + Mathf.RoundToInt(Mathf.Cos(dirTarget) * 10);
            // Boss rooms are tried at the farthest remaining arrows first. A failed placement
            // clears the record and calls spawnRooms again, which rebuilds the entire map under a
            // new root.
            if (bossRoomSpawn.Count > 0)
            {
                var tempRoom = spawnRoom(genTarget.position.x, genTarget.position.z, genTarget.eulerAngles.y, -1);
                if (tempRoom == null)
                {
                    roomPreRanomRecord.Clear();
                    spawnRooms(); //recuersive
                }
            }
            else if (!doorMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ) ||
                     !colMap.ContainsKey(wayPosX + "_" + wayPosZ))
            {
                if (doorMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ))
                {
                    doorMap.Remove(genTargetPosX + "_" + genTargetPosZ);
                }

                GameObject go = (GameObject) Instantiate (wallSolid, new Vector3 (genTarget.transform.position.x, 0, genTarget.transform.position.z), Quaternion.identity);
                if(!wallSolidMap.ContainsKey(genTargetPosX + "_" + genTargetPosZ)) ///added 2017.11.20  for wallPosition saving--
                {
                    wallSolidMap.Add(genTargetPosX + "_" + genTargetPosZ, wallSolid);
                }

                go.transform.SetParent (rootRoom.transform);
				go.transform.localEulerAngles = new Vector3(0, genTarget.transform.eulerAngles.y, 0);
            }
        }

        // In random mode the record is appended as one text row in the same literal form as
        // roomPreRandom rows; a start value of 3 followed by rooms 5 and 2 becomes "new int[] {3,
        // 5, 2 }, ".
        if(makeRandomRooms)
        if (roomPreRanomRecord.Count > 0)
        {
            roomlists[GameUI.mapID] += "new int[] {";
            for (var i = 0; i < roomPreRanomRecord.Count; i++)
            {
                roomlists[GameUI.mapID] += "" + roomPreRanomRecord[i];
                if (i < roomPreRanomRecord.Count - 1)
                    roomlists[GameUI.mapID] += ", ";
            }
            roomlists[GameUI.mapID] += " }, \n";
        }

        // Every call logs the rows for all maps, each wrapped in a new int[][] block, in the same
        // shape as roomPreRandom.
        var str = "";
        for (var i = 0; i < roomlists.Length; i++)
            str += "new int[][]{ \n" + roomlists[i] + "\n },";
        Debug.LogWarning(str);
    }

    /// <summary>
    /// Tests whether every 20-unit cell covered by the room's roomBound children is still free in
    /// colMap. The room must already be positioned and rotated, since world positions and
    /// eulerAngles are read. Cells are sampled from the bound's lower corner plus 10, the same keys
    /// paintMap writes: a bound centred at x = 0 and 20 wide gives 0 - 10 + 10 = 0 and samples only
    /// x = 0. A room without a roomBound child fits anywhere.
    /// </summary>
    private bool canFit(GameObject obj)
    {
        foreach (Transform t in obj.transform) {
            if (t.tag == "roomBound") {
                var posX = t.position.x;
                var posZ = t.position.z;
                var with = t.localScale.x;
                var height = t.localScale.z;
                var dir = t.eulerAngles.y / 180f * Mathf.PI;

                // An absolute sine above 0.9 means a quarter turn either way, so width and depth
                // swap.
                if (Mathf.Sin (dir) > 0.9f || Mathf.Sin (dir) < -0.9f) {
                    with = t.localScale.z;
                    height = t.localScale.x;
                }

                var offsetX = - (with * 0.5f) + 10;
                var offsetZ = - (height * 0.5f) + 10;
                posX = Mathf.RoundToInt(posX) + offsetX;
                posZ = Mathf.RoundToInt(posZ) + offsetZ;
                // Sizes are truncated to int and stepped by one cell, so a 40-unit side samples
                // two cells.
                for (var i = (int)posZ; i < (int)posZ + (int)height; i += 20) {
                    for (var j = (int)posX; j < (int)posX + (int)with; j += 20) {
                        if (colMap.ContainsKey (j + "_" + i)) {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Snaps a world point to the nearest multiple of 20 on each axis and returns the roomBound
    /// covering that cell, or null when the cell is empty. For (7, 31), round(0.35) * 20 = 0 and
    /// round(1.55) * 20 = 40, so the key is "0_40".
    /// </summary>
    public static GameObject getMap(float x, float z)
    {
        x = Mathf.RoundToInt(x / 20) * 20;
        z = Mathf.RoundToInt(z / 20) * 20;
        var strCoord = x + "_" + z;
        var map = (GameObject) colMap[strCoord];
        return map;
    }

    /// <summary>
    /// Registers a placed room in the shared maps. The room's origin, which is the arrow it was
    /// attached to, becomes a doorMap entry unless dist is 0 or a wall stands there. Each doorArrow
    /// is added to arrowMap the first time its position appears, and a second arrow at the same
    /// spot turns it into a door. Each roomBound is snapped to whole units, listed in roomMap and
    /// marks its cells in colMap, without overwriting cells another room claimed.
    /// </summary>
    private void paintMap(GameObject obj)
    {
        var posX = Mathf.RoundToInt(obj.transform.position.x);
        var posZ = Mathf.RoundToInt(obj.transform.position.z);
        if (dist > 0 && !doorMap.ContainsKey(posX + "_" + posZ) &&
            !wallSolidMap.ContainsKey(posX + "_" + posZ)) {
            doorMap.Add(posX + "_" + posZ, obj);
        }

        foreach (Transform t in obj.transform) {
            // Only arrows at free, unwalled spots become doors; an arrow at a walled spot is
            // neither stored nor turned into a door.
            if (t.tag == "doorArrow") {
                var posXArrow = Mathf.RoundToInt(t.position.x);
                var posZArrow = Mathf.RoundToInt(t.position.z);
                if (arrowMap.ContainsKey(posXArrow + "_" + posZArrow) && 
                    !wallSolidMap.ContainsKey(posXArrow + "_" + posZArrow)) {
                    if (!doorMap.ContainsKey(posXArrow + "_" + posZArrow))
                        doorMap.Add(posXArrow + "_" + posZArrow, t.gameObject);
                } else if (!arrowMap.ContainsKey(posXArrow + "_" + posZArrow)) {
                    arrowMap.Add(posXArrow + "_" + posZArrow, t.gameObject);
                }
            }

            // Position and scale are rounded on the object itself before the MeshRenderer bounds
            // are read, so the bounds come from whole-unit values.
            if (t.tag == "roomBound") {
                var pos = new Vector3(t.position.x, t.position.y, t.position.z);
                pos.x = Mathf.RoundToInt(pos.x);
                pos.z = Mathf.RoundToInt(pos.z);
                t.position = pos;
                var sizeNew = new Vector3(t.localScale.x, t.localScale.y, t.localScale.z);
                sizeNew.x = Mathf.RoundToInt(sizeNew.x);
                sizeNew.z = Mathf.RoundToInt(sizeNew.z);
                t.localScale = sizeNew;
                var bbox = t.GetComponent<MeshRenderer>().bounds;
                var minX = bbox.min.x;
                var minZ = bbox.min.z;
                var with = bbox.max.x - bbox.min.x;
                var height = bbox.max.z - bbox.min.z;

                minX = Mathf.RoundToInt (minX) + 10;
                minZ = Mathf.RoundToInt (minZ) + 10;
                // Sizes are rounded to whole cells: a 38-unit span becomes round(1.9) * 20 = 40,
                // two cells.
                with = Mathf.RoundToInt (with / 20) * 20;
                height = Mathf.RoundToInt (height / 20) * 20;
                var key = Mathf.RoundToInt (t.position.x) + "_" + Mathf.RoundToInt (t.position.z);
                if (!roomMap.Contains (key)) {
                    Debug.LogWarning("Room Map Add: " + key);
                    roomMap.Add (key, t.gameObject);
                }

                for (var i = (int)(minZ); i < (minZ + height); i += 20) {
                    for (var j = (int)(minX); j < (minX + with); j += 20) {
                        if (!colMap.ContainsKey (j + "_" + i)) {
                            colMap.Add (j + "_" + i, t.gameObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nearest flag distance, or 99999 when no flags exist, which exceeds the 39-unit spacing
    /// spawnRoom asks for.
    /// </summary>
    private float getClosestFlagDist(Vector3 pos)
    {
        var dist = 99999f;
        for (var i = 0; i < flagList.Count; i++)
        {
            var flag = (GameObject)flagList[i];
            var distNew = Common.getDist3(flag.transform.position, pos);
            if (distNew < dist)
            {
                dist = distNew;
            }
        }

        return dist;
    }

    /// <summary>
    /// Keys are collected first and removed afterwards because a Hashtable cannot be changed while
    /// it is enumerated. A destroyed Unity object compares equal to null, so this also catches
    /// entries whose object was destroyed elsewhere.
    /// </summary>
    public void cleanupObjectMap()
    {
        var deadObjectsList = new ArrayList();
        foreach (DictionaryEntry entry in objectMap)
        {
            var obj = (GameObj) entry.Value;
            if (obj == null)
            {
                deadObjectsList.Add(entry.Key);
            }
        }

        for (var i = 0; i < deadObjectsList.Count; i++)
        {
            objectMap.Remove(deadObjectsList[i]);
        }
    }

    /// <summary>
    /// Same search without the line-of-sight penalty.
    /// </summary>
    public GameObj getClosestEnemy(GameObj obj)
    {
        return getClosestEnemy(obj, false);
    }

    /// <summary>
    /// Scans every registered object and returns the nearest living one that has a Character or
    /// Spawner1 component and is on a positive team other than obj's, skipping objects in the
    /// combined ENEMYWALLACE + AIINTRO state. Returns null when obj is null or nothing qualifies.
    /// </summary>
    public GameObj getClosestEnemy(GameObj obj, bool needsRay)
    {
        if (obj == null)
        {
            return null;
        }

        var dist = 99999f;
        GameObj objClosest = null;
        foreach (DictionaryEntry entry in objectMap)
        {
            var tempObj = (GameObj) entry.Value;

            if (tempObj)
            {
                var tempChar = tempObj.GetComponent<Character>();
                Spawner1 tempSpawner1 = null;
                if (!tempChar)
                {
                    tempSpawner1 = tempObj.GetComponent<Spawner1>();
                }

                if (tempChar != null || tempSpawner1 != null)
                {
                    if (tempObj != null && tempObj.state != tempObj.ENEMYWALLACE + tempObj.AIINTRO &&
                        tempObj.hp > 0 &&
                        tempObj.teamID > 0 &&
                        tempObj.teamID != obj.teamID)
                    {
                        var distNew = Common.getDist3 (obj.transform.position, tempObj.transform.position);

						// With needsRay a blocked line adds 6 units, so a visible enemy at 14
						// beats a hidden one at 10 (scored 16). The ray starts 1 unit up and stops
						// 1 unit short of the distance to the target.
						if(needsRay)
						{
							var dirVec = Vector3.Normalize (tempObj.transform.position - obj.transform.position);
							var ray = new Ray(obj.pos + Vector3.up, dirVec);
							RaycastHit hit;

							var distTemp = Common.getDist3 (obj.transform.position - tempObj.transform.position) - 1;
							if (Physics.Raycast (ray, out hit, distTemp, Common.layerMask)) {
								distNew += 6;
							}
						}


                        if (distNew < dist)
                        {
                            objClosest = tempObj;
                            dist = distNew;
                        }
                    }
                }
            }
        }

        return objClosest;
    }

    /// <summary>
    /// Unknown IDs are ignored; the object is unregistered before TrashMan.despawn receives its
    /// GameObject.
    /// </summary>
    public void removeObject(string objectID)
    {
        if (!objectMap.ContainsKey(objectID))
            return;

        var obj = (GameObj) objectMap[objectID];
        objectMap.Remove(objectID);
		TrashMan.despawn(obj.gameObject);
    }

    /// <summary>
    /// Unity's null check skips destroyed objects without touching the map.
    /// </summary>
    public void removeObject(GameObj obj)
    {
        if (!obj) {
            return;
        }

        objectMap.Remove(obj.objectID);
		TrashMan.despawn (obj.gameObject);
    }

    /// <summary>
    /// The first object registered under an ID wins; a later call with the same ID leaves both the
    /// map and the new object's objectID unchanged.
    /// </summary>
    public void addObjectID(string objectID, GameObj obj)
    {
        if (objectMap.ContainsKey(objectID))
            return;

        objectMap.Add(objectID, obj);
        obj.objectID = objectID;
    }

    /// <summary>
    /// Fetches the GameObj component before the duplicate check.
    /// </summary>
    public void addObjectID(string objectID, GameObject gameObject)
    {
        var obj = gameObject.GetComponent<GameObj>();
        if (objectMap.ContainsKey(objectID))
            return;

        objectMap.Add(objectID, obj);
        obj.objectID = objectID;
    }

    /// <summary>
    /// Creates a player under the map root, or returns the object already registered under that ID.
    /// The local Photon player is made the controlled player and given the loadout stored in
    /// GameUI.
    /// </summary>
    public GameObj spawnPlayer(string objectID, string name, int skinID)
    {
        if (rootRoom == null)
        {
            print("no root room");
            return null;
        }

        // Names are kept only in multiplayer.
        if (!GameUI.isMulti)
            name = "";

        // skinID is 1-based into charList, and skins above 4 fold back by 4 for charID, so skin 6
        // gives character 2.
        var charID = skinID;
        if (charID > 4)
            charID -= 4;

        if (objectMap.ContainsKey(objectID))
        {
            return (GameObj) objectMap[objectID];
        }

        // The spawn point is defaultSpawnPos moved onto the ground found from 6 units above it,
        // plus 1.
        var newGroundHeight = Common.getGroundHeight(defaultSpawnPos + Vector3.up * 6);
        var newPos = defaultSpawnPos;
        newPos.y = newGroundHeight + 1;

        var objParent = (GameObject) Instantiate (charList[skinID - 1], newPos, Quaternion.identity);
        objParent.transform.SetParent (rootRoom.transform);
        var player = objParent.GetComponent<Player>();
        player.pos = newPos;
        player.transform.position = newPos;
        player.nickName = name;
        player.charID = charID;
        player.skinID = skinID;
        player.isOtherPlayer = objectID != Common.getMyPlayerID();
        addObjectID(objectID, player);

        if (objectID == ("p" + PhotonNetwork.player.ID))
        {
            player.setMyPlayer();
            player.updatePlayer(GameUI.myWeaponType, GameUI.myWeaponLV, GameUI.myPetID1, GameUI.myPetID2, GameUI.myHomingID);
        }

        return objParent.GetComponent<GameObj>();
    }

    /// <summary>
    /// Spawns one attack by weapon type group. weaponNum = 1 + ceil(weaponLV / 2), capped at 3, so
    /// levels 0, 1, 2 and 3 give 1, 2, 2 and 3; damage is baseDamage plus 0.1 per level. The
    /// grouped types return null after spawning, and only the final single-spawn path returns the
    /// object.
    /// </summary>
    public GameObj spawnWeapons(GameObj objParent, Vector3 pos, int type, int weaponLV)
    {
        var weaponNum = 1 + Mathf.CeilToInt(weaponLV * 0.5f);
        if (weaponNum > 3)
        {
            weaponNum = 3;
        }

        var damage = objParent.baseDamage + weaponLV * 0.1f;
        var scaleFactor = 0.6f;

        GameObj obj = null;

        // A single object with its level and damage set.
        if (type == 20 || type == 23 || type == 26 || type == 29)
        {
            scaleFactor = 0.7f + weaponLV * 0.1f;
            obj = spawnWeapon(objParent, pos, type);
            obj.weaponLV = weaponLV;
            obj.damage = damage;

            return null;
        }

        // weaponNum copies, each shifted by -offset + Rnd(2 * offset) on both axes, with offset
        // 0.4 + 0.3 per level, and each dealing an equal share of the damage. At level 2 that is 2
        // copies with offset 1.0 and scale 0.7, each with half the damage.
        if (type == 21 || type == 24 || type == 27 || type == 30)
        {
            scaleFactor = 0.6f;
            if (weaponLV > 0)
            {
                scaleFactor = 0.5f + weaponLV * 0.1f;
            }

            for (var i = 0; i < weaponNum; i++)
            {
                var offset = 0.4f + weaponLV * 0.3f;
                var offsetPos = Vector3.left * (-offset + Common.Rnd (offset * 2)) +
                                Vector3.back * (-offset + Common.Rnd (offset * 2));
                obj = spawnWeapon(objParent, pos + offsetPos, type);
                obj.weaponLV = weaponLV;
                obj.damage = damage / weaponNum;
                obj.transform.localScale = new Vector3 (
                    obj.transform.localScale.x * scaleFactor,
                    obj.transform.localScale.y * scaleFactor,
                    obj.transform.localScale.z * scaleFactor
                );
            }

            return null;
        }

        // Three copies at -0.5, 0 and 0.5 radians around the parent's facing, each with 60 percent
        // damage and scaled 0.4 plus 0.1 per level.
        if (type == 22 || type == 25 || type == 28 || type == 31)
        {
            scaleFactor = 0.4f + weaponLV * 0.1f;
            for (var i = -0.5f; i < 0.6f; i += 0.5f)
            {
                obj = spawnWeapon(objParent, pos, type);
                obj.angle = i + objParent.transform.eulerAngles.y / 180f * Mathf.PI;
                obj.weaponLV = weaponLV;
                obj.damage = damage * 0.6f;
                obj.transform.localScale = new Vector3 (
                    obj.transform.localScale.x * scaleFactor, 
                    obj.transform.localScale.y * scaleFactor,
                    obj.transform.localScale.z * scaleFactor
                );
            }

            return null;
        }

        // Five copies at offsets -2 to 2 radians added to pi plus the facing, a fan pointing
        // behind the parent, each with damage, base damage and hp fixed at 2.5.
        if (type == 37)
        {
            for (var i = -2f; i < 2.1f; i++)
            {
                obj = spawnWeapon(objParent, pos, type);
                obj.angle = 3.1415927f + i + objParent.transform.eulerAngles.y / 180f * Mathf.PI;
                obj.damage = obj.baseDamage = obj.hp = 2.5f;
            }

            return null;
        }

        // The same rear fan in 0.6-radian steps from -3 up to below 3, fixed at 2.2.
        if (type == 48)
        {
            for (var i = - 3f; i < 3f; i += 0.6f)
            {
                obj = spawnWeapon (objParent, pos, type);
                obj.angle = 3.1415927f + i + objParent.transform.eulerAngles.y / 180f * Mathf.PI;
                obj.damage = obj.baseDamage = obj.hp = 2.2f;
            }

            return null;
        }

        // Any other type spawns once; types 36 to 39 that reach this point get a fixed damage of
        // 2.
        obj = spawnWeapon(objParent, pos, type);
        if (type >= 36 && type <= 39)
        {
            obj.damage = obj.baseDamage = 2;
        }

        return obj;
    }

    /// <summary>
    /// Takes a weapon instance from TrashMan for weaponList[type], puts it under the map root and
    /// copies team, remote flag, facing and damage from objParent; returns null when no map exists.
    /// The object is activated last, after every field is set.
    /// </summary>
    public GameObj spawnWeapon(GameObj objParent, Vector3 pos, int type)
    {
        if (rootRoom == null)
        {
            return null;
        }

		var objWeapon = TrashMan.spawn(weaponList[type], pos, Quaternion.identity);
        // Scale is reset to one because spawnWeapons multiplies it after this call returns.
        objWeapon.transform.localScale = Vector3.one;
        var objWeaponController = objWeapon.GetComponent<CharacterController>();
        if (objWeaponController)
        {
            objWeaponController.stepOffset = 0;
            objWeaponController.Move(Vector3.zero);
        }

        objWeapon.transform.SetParent (rootRoom.transform);

        var obj = objWeapon.GetComponent<GameObj>();
        obj.stateFrame = 0;
        obj.isOtherPlayer = objParent.isOtherPlayer;

        obj.teamID = objParent.teamID;

        obj.angle = objParent.transform.eulerAngles.y / 180f * Mathf.PI;

        // Types 20 to 31 hide their sprite and keep their own rotation; other types take the
        // parent's rotation.
        if (type >= 20 && type <= 31)
        {
            objWeapon.GetComponentInChildren<SpriteRenderer>()
                .enabled = false;
        }
        else
        {
            objWeapon.transform.eulerAngles = objParent.transform.eulerAngles;
        }

        obj.objParent = objParent;

        obj.weaponType = type;
        obj.baseDamage = objParent.baseDamage;
        obj.damage = objParent.damage;

        objWeapon.SetActive(true);

        return obj;
    }

    /// <summary>
    /// Returns (x + RndMap(w), 0, z + RndMap(d)). Callers pass a bound's lower corner and its size
    /// after the 4-unit shrink, which leaves a 2-unit margin on each side of the room.
    /// </summary>
    private Vector3 getRndPos(float x, float z, float w, float d)
    {
        var pos = new Vector3 (x + w * 0.5f, 0, z + d * 0.5f);
        for (var i = 0; i < 10; i++)
        {
            pos = new Vector3(x + Common.RndMap(w), 0, z + Common.RndMap(d));
            return pos;
        }

        return pos;
    }

    /// <summary>
    /// Uses the plain roll, without an object for the random call.
    /// </summary>
    public void spawnRndItem(Vector3 spawnPos)
    {
        spawnRndItem(spawnPos, null);
    }

    /// <summary>
    /// Compares Common.Rnd(100), or its variant taking rndObj when one is given, against cumulative
    /// thresholds and drops one item 2 units above spawnPos. Below 15 gives item 1, below 40 item
    /// 3, below 65 one of items 4 to 6, below 68 item 7, below 75 item 8, and below 100 item 10; a
    /// roll of 100 or more drops nothing.
    /// </summary>
    public void spawnRndItem(Vector3 spawnPos, GameObj rndObj)
    {
        GameObject objItem = null;
        var rndItem = Common.Rnd(100);
        if (rndObj)
        {
            rndItem = Common.Rnd(100, rndObj);
        }

        if (rndItem < 15)
        {
            objItem =
                (GameObject) Instantiate(itemList[1],
                    new Vector3(spawnPos.x, spawnPos.y + 2, spawnPos.z), Quaternion.identity);
        }
        else if (rndItem < 40)
        {
            objItem =
                (GameObject) Instantiate(itemList[3],
                    new Vector3(spawnPos.x, spawnPos.y + 2, spawnPos.z), Quaternion.identity);
        }
        else if (rndItem < 65)
        {
            objItem = (GameObject) Instantiate(itemList[4 + Common.Rnd(3)],
                new Vector3(spawnPos.x, spawnPos.y + 2, spawnPos.z), Quaternion.identity);
        }
        else if (rndItem < 68)
        {
            objItem =
                (GameObject) Instantiate(itemList[7],
                    new Vector3(spawnPos.x, spawnPos.y + 2, spawnPos.z), Quaternion.identity);
        }
        else if (rndItem < 75)
        {
            objItem =
                (GameObject) Instantiate(itemList[8],
                    new Vector3(spawnPos.x, spawnPos.y + 2, spawnPos.z), Quaternion.identity);
        }
        else if (rndItem < 100)
        {
            objItem =
                (GameObject) Instantiate(itemList[10],
                    new Vector3(spawnPos.x, spawnPos.y + 2, spawnPos.z), Quaternion.identity);
        }

        if (objItem != null)
        {
            objItem.transform.SetParent(rootRoom.transform);
            var gameobjItem = objItem.GetComponent<GameObj>();
            gameobjItem.isSpawn = true;
        }
    }

    /// <summary>
    /// Instantiates the room for type at the rounded point: 0 is the start room, -1 the head of
    /// bossRoomSpawn, -2 the head of specialRoomSpawn, and any other value roomPool[type]. If
    /// canFit fails, the room is destroyed and null is returned. On success the room is counted,
    /// registered through paintMap and populated per roomBound, and its doorArrows are appended to
    /// genList, which the loops in spawnRooms depend on.
    /// </summary>
    private GameObject spawnRoom(float x, float z, float rotationY, int type)
    {
        x = Mathf.RoundToInt(x);
        z = Mathf.RoundToInt(z);

        // Yaw snaps to 90-degree steps, so 87.4 becomes round(0.97) * 90 = 90.
        rotationY = Mathf.RoundToInt(rotationY / 90) * 90;

        if (rootRoom == null)
        {
            return null;
        }

        // Snapshot of the field used for every distance rule below.
        var distTemp = dist;
        GameObject newRoom;
        if (type == 0) {
            newRoom = (GameObject) Instantiate(startRoom, new Vector3(x, 0, z), Quaternion.identity);
        } else if (type == -1) {
            newRoom = (GameObject)Instantiate((GameObject)bossRoomSpawn[0], new Vector3(x, 0, z), Quaternion.identity);
        } else if(type == -2) {
            newRoom = (GameObject)Instantiate((GameObject)specialRoomSpawn[0], new Vector3(x, 0, z), Quaternion.identity);
        }else{
            newRoom = (GameObject) Instantiate(roomPool[type], new Vector3(x, 0, z), Quaternion.identity);
        }

        newRoom.transform.SetParent (rootRoom.transform);
        // Rotation must be applied before canFit, which reads world positions.
        newRoom.transform.localEulerAngles = new Vector3 (0, rotationY, 0);
        if (!canFit (newRoom)) {
            // Destroy is deferred until the frame ends, so the name is still readable in the log.
            Destroy (newRoom);
            print("cant fit " + x +"_" + z + "name:" + newRoom.name);
            return null;
        }

        // bossRoom
        if (type == -1) {
            // Queues are popped only after the room fits, so a failed attempt can retry the same
            // prefab.
            bossRoomSpawn.RemoveAt(0);
        }

        if (type == -2)
        {
            specialRoomSpawn.RemoveAt(0);
        }

        genRoomCount--;
        spawnedRoomCount++;
        paintMap (newRoom);

        foreach (Transform t in newRoom.transform) {
            if (t.tag == "roomBound") {
                if (type == -1) {
                    exitPos = t.position;
                }

                if (type == -2)
                {
                    // midPointPos is the point 10 units along the special room's forward direction
                    // from its origin.
                    GameUI.midPointPos = newRoom.transform.position + newRoom.transform.forward * 10;
                }

                var with = t.localScale.x;
                var height = t.localScale.z;
                var dir = t.eulerAngles.y / 180f * Mathf.PI;
                if (Mathf.Sin (dir) > 0.9f || Mathf.Sin (dir) < -0.9f) {
                    with = t.localScale.z;
                    height = t.localScale.x;
                }

                // Enemy budget is the cells covered plus 0.4 per distance step, so a 40 by 60
                // bound at dist 5 gives 2 * 3 + 2 = 8.
                var areaHeight = with / 20 * (height / 20);
                var spawnEnemyAmount = areaHeight + (distTemp * 0.4f);
                if (distTemp <= 0) {
                    spawnEnemyAmount = 0;
                }

                // Keeps things placed in the room 2 units from every edge.
                with -= 4;
                height -= 4;

                var doorProb = GameUI.stageID == 3 ? 50 : 70;
                var allocateKey = GameUI.stageID >= 2 ? 3 : 2;
                // A door is placed at the room's entry only on maps up to 8, after a non-negative
                // room type, at least 2 steps from bossPos, and when doorAllowance exceeds 2
                // (stage 1) or 3 (later stages). It also needs Common.RndMap(100) below 70, or
                // below 50 in stage 3. Each door uses one allowance.
                if (GameUI.mapID <= 8 &&
                    prevRoomType >= 0 && distTemp >= 2 && doorAllowance > allocateKey && Common.RndMap (100) < doorProb)
                {
                    var newDoor = (GameObject) Instantiate (door, new Vector3 (x, 0, z), Quaternion.identity);
                    newDoor.transform.localEulerAngles = new Vector3 (0, rotationY, 0);
                    newDoor.transform.SetParent (rootRoom.transform);
                    doorAllowance--;
                }

                // place flag
                if (type > 0 && dist >= 3) {
                    if (getClosestFlagDist (t.position) > 39 || needsFlag) {
                        needsFlag = false;
                        var flagPos = getRndPos(
                            t.position.x - with * 0.5f,
                            t.position.z - height * 0.5f,
                            with, height
                        );

                        if (GameUI.stageID == 4)
                        {
                            flagPos.x = x;
                            flagPos.z = z + 1;
                            if (GameUI.mapID == 10)
                            {
                                flagPos.z = z + 15;
                                flagPos.x = 5;
                            }
                        }

                        var flag = (GameObject) Instantiate (itemList[0], new Vector3(flagPos.x, 0, flagPos.z),
                            Quaternion.identity);
                        flag.transform.SetParent (rootRoom.transform);

                        flagList.Add (flag);
                    }
                }

                // place key
                var placeKeyOn = 0;
                // Key level: at dist 3 or more, a RndMap(100) below 70 sets 1, and once the phase
                // budget is at or below half it becomes 2. Boss and special rooms get 4, and the
                // exceptions below reset it to 0. A non-zero level then gets one RndMap(100) roll
                // against keyProb, and each key placed adds one door allowance.
                if (distTemp >= 3) {
                    if (Common.RndMap (100) < 70) {
                        placeKeyOn = 1;
                    }

                    if (genRoomCount <= maxRoomCount * 0.5f) {
                        placeKeyOn = 2;
                    }
                }

                if (type < 0) {
                    placeKeyOn = 4;
                }
                if (GameUI.stageID == 2 && type == 10) {
                    placeKeyOn = 0;
                }

                if (GameUI.mapID == 19 && type == -2) {
                    placeKeyOn = 0;
                }

                if (GameUI.mapID == 1 || GameUI.mapID == 4) {
                    if (type == -1) {
                        placeKeyOn = 0;
                    }
                }

                var keyProb = GameUI.stageID == 3 ? 80 : 60;
                if (GameUI.stageID == 4)
                    keyProb = 0;

                // The && stops before the roll when placeKeyOn is 0, so the number of RndMap draws
                // varies from room to room.
                if (placeKeyOn > 0 && Common.RndMap (100) < keyProb) {
                    GameUI.keyCountTotalInMap++;
                    doorAllowance++;
                    var keyPos = getRndPos (
                        t.position.x - with * 0.5f,
                        t.position.z - height * 0.5f,
                        with, height
                    );

                    // A keyArea child overrides the position with a point from its own getRndPos.
                    var keyArea = newRoom.transform.FindChild ("keyArea");
                    if (keyArea != null) {
                        var keyAreaScript = keyArea.gameObject.GetComponent<global::keyArea> ();
                        keyPos = keyAreaScript.getRndPos ();
                    }

                    var objItem = (GameObject) Instantiate (itemList[2], new Vector3 (keyPos.x, 0, keyPos.z),
                        Quaternion.identity);
                    objItem.transform.SetParent (rootRoom.transform);
                }

                // hide key area
                var keyAreaObj = newRoom.transform.FindChild ("keyArea");
                    // keyArea is hidden whether or not a key used it.
                    if (keyAreaObj != null) {
                        var keyAreaRenderer = keyAreaObj.gameObject.GetComponent<MeshRenderer> ();
                        keyAreaRenderer.enabled = false;
                    }

                // bonus
                    if (Common.RndMap (100) < 15)
                {
                    // Bonus pickup on a RndMap(100) roll below 15, placed inside the shrunk bound.
                    var bonusPos = getRndPos (
                        t.position.x - with * 0.5f,
                        t.position.z - height * 0.5f,
                        with, height
                    );
                    var shield = (GameObject) Instantiate (itemList[11], new Vector3(bonusPos.x, 0, bonusPos.z),
                        Quaternion.identity);
                    shield.transform.SetParent (rootRoom.transform);
                }

                // start room, boss and special rooms (type < 0) have no enemies.
                if (type < 0 || GameUI.mapID == 11 || spawnedRoomCount <= 1) {
                    spawnEnemyAmount = 0;
                }

                // Stage 1 draws the big enemy type from Common.RndMap(cap), where cap = 1 +
                // (int)(dist * 1.5) is clamped to 3..8; a larger cap makes higher rolls, which
                // select later types in the chain, possible. At dist 2 the cap is 4. Room type 9
                // gets no enemies in this stage.
                if (GameUI.stageID == 1){
                    var bigChaProb = 1 + (int) (distTemp * 1.5f);
                    if (bigChaProb < 3)
                    {
                        bigChaProb = 3;
                    }

                    if (bigChaProb > 8)
                    {
                        bigChaProb = 8;
                    }

                    var rndBigCharType = Common.RndMap(bigChaProb);
                    if (type == 9 || type < 0)
                    {
                        spawnEnemyAmount = 0;
                    }
                    enemyTypeSmall1 = 0;
                    enemyTypeSmall2 = 1;
                    enemyTypeSpawner = 2;
                    if (rndBigCharType <= 1){
                        enemyTypeBig = 2;
                    }else if (rndBigCharType <= 2){
                        enemyTypeBig = 3;
                    }else if (rndBigCharType <= 3){
                        enemyTypeBig = 4;
                    }
                    else if (rndBigCharType <= 4){
                        enemyTypeBig = 5;
                    }
                    else if (rndBigCharType <= 5){
                        enemyTypeBig = 6;
                    }
                    else if (rndBigCharType <= 6){
                        enemyTypeBig = 7;
                    }
                    else if (rndBigCharType <= 7){
                        enemyTypeBig = 8;
                    }
                }

                // Stage 2 uses dist * 2 clamped to 3..9 and keeps enemies in room type 9.
                if (GameUI.stageID == 2){
                    var bigChaProb = 1 + (int) (distTemp * 2);
                    if (bigChaProb < 3)
                    {
                        bigChaProb = 3;
                    }

                    if (bigChaProb > 9)
                    {
                        bigChaProb = 9;
                    }

                    var rndBigCharType = Common.RndMap(bigChaProb);
                    enemyTypeSmall1 = 9;
                    enemyTypeSmall2 = 10;
                    enemyTypeSpawner = 20;

                    if (rndBigCharType <= 1){
                        enemyTypeBig = 21;
                    }else if (rndBigCharType <= 2){
                        enemyTypeBig = 12;
                    }
                    else if (rndBigCharType <= 3){
                        enemyTypeBig = 13;
                    }
                    else if (rndBigCharType <= 4){
                        enemyTypeBig = 14;
                    }
                    else if (rndBigCharType <= 5){
                        enemyTypeBig = 15;
                    }
                    else if (rndBigCharType <= 6){
                        enemyTypeBig = 17;
                    }
                    else if (rndBigCharType <= 7){
                        enemyTypeBig = 18;
                    }
                    else if (rndBigCharType <= 8){
                        enemyTypeBig = 22;
                    }
                }

                // Stage 3 uses dist * 1.5 clamped to 3..17 and, like stage 1, gives room type 9 no
                // enemies.
                if (GameUI.stageID == 3){
                    var bigChaProb = 1 + (int) (distTemp * 1.5f);
                    if (bigChaProb < 3)
                    {
                        bigChaProb = 3;
                    }

                    if (bigChaProb > 17)
                    {
                        bigChaProb = 17;
                    }

                    var rndBigCharType = Common.RndMap(bigChaProb);
                    if (type == 9 || type < 0)
                    {
                        spawnEnemyAmount = 0;
                    }
                    enemyTypeSmall1 = 0;
                    enemyTypeSmall2 = 24;
                    enemyTypeSpawner = 2;
                    if (rndBigCharType <= 2)
                    {
                        enemyTypeBig = 26;
                    }
                    else if (rndBigCharType <= 4)
                    {
                        enemyTypeBig = 25;
                    }
                    else if (rndBigCharType <= 6)
                    {
                        enemyTypeBig = 28;
                    }
                    else if (rndBigCharType <= 8)
                    {
                        enemyTypeBig = 27;
                    }
                    else if (rndBigCharType <= 9)
                    {
                        enemyTypeBig = 29;
                    }
                    else if (rndBigCharType <= 10)
                    {
                        enemyTypeBig = 2;
                    }
                    else if (rndBigCharType <= 11)
                    {
                        enemyTypeBig = 1;
                    }
                    else if (rndBigCharType <= 12)
                    {
                        enemyTypeBig = 3;
                    }
                    else if (rndBigCharType <= 13)
                    {
                        enemyTypeBig = 4;
                    }
                    else if (rndBigCharType <= 14)
                    {
                        enemyTypeBig = 5;
                    }
                    else if (rndBigCharType <= 15)
                    {
                        enemyTypeBig = 6;
                    }
                    else if (rndBigCharType <= 16)
                    {
                        enemyTypeBig = 18;
                    }
                }

                // Spends the budget by rolling Common.RndMap(12) (8 in stage 4): low rolls add
                // small enemies, 3 or 4 the spawner type, 5 the single allowed type 23, 6 a type
                // from 33 upward, and 7 or more the big type. A roll whose cost does not fit sets
                // createSpawnNum to 0 and subtracts nothing, and the loop stops after 302 passes
                // even if budget remains.
                var loopCount = 0;
                gnomeAllowance = Common.RndMap(100) < 20 ? 1 : 0;
                while (spawnEnemyAmount > 0) {
                    var createSpawnNum = 0;
                    var spawnEID = 0;
                    var rnd = Common.RndMap(12);
                    if (GameUI.stageID == 4)
                        rnd = Common.RndMap(8);
                    if (rnd <= 1) {
                        spawnEID = enemyTypeSmall1;
                        spawnEnemyAmount -= 1;
                        createSpawnNum = 6;
                    }

                    if (rnd == 2 && spawnEnemyAmount >= 1.5f) {
                        spawnEID = enemyTypeSmall2;
                        createSpawnNum = 6;
                        spawnEnemyAmount -= 1.5f;
                    }

                    if (rnd == 3 || rnd == 4) {
                        if (spawnEnemyAmount >= 2.5f) {
                            spawnEID = enemyTypeSpawner;
                            createSpawnNum = 1;
                            spawnEnemyAmount -= 2.5f;
                        }
                    }

                    if (rnd == 5 && gnomeAllowance > 0) {
                        gnomeAllowance--;
                        spawnEID = 23;
                        spawnEnemyAmount--;
                        createSpawnNum = 1;
                    }

                    if (rnd == 6) {
                        spawnEID = 33 + Common.RndMap (3);
                        createSpawnNum = 1;
                        spawnEnemyAmount -= 1;
                    }

                    if (rnd >= 7) {
                        spawnEID = enemyTypeBig;
                    }

                    // Stage 4 replaces the choice: every pass costs 1 and picks type 36, or 14 or
                    // 33 onward for rolls 0 and 1. The count set by the roll above is used unless
                    // a rule below changes it.
                    if (GameUI.stageID == 04)
                    {
                        spawnEID = 36;
                        spawnEnemyAmount -= 1;
                        if (rnd == 0)
                            spawnEID = 14;
                        if (rnd == 1)
                            spawnEID = 33 + Common.RndMap(3);
                    }

                    // Per-type rules set how many spawn points one pick makes and what it costs,
                    // and apply only when enough budget is left; type 6 with 3.5 left makes 2
                    // points and leaves 0.5.
                    if (spawnEID == 3 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 4 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 5 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 6 && spawnEnemyAmount >= 3) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 7 && spawnEnemyAmount >= 3) {
                        createSpawnNum = 3 + Common.RndMap (2);
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 8 && spawnEnemyAmount >= 3) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 21 && spawnEnemyAmount >= 3) {
                        createSpawnNum = 1;
                        spawnEnemyAmount -= 2.5f;
                    }

                    if (spawnEID == 12 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 13 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 14 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 3;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 15 && spawnEnemyAmount >= 2) {
                        createSpawnNum = 1;
                        spawnEnemyAmount -= 2;
                    }

                    if (spawnEID == 17 && spawnEnemyAmount >= 2.5f) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2.5f;
                    }

                    if (spawnEID == 18 && spawnEnemyAmount >= 2.5f) {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 2.5f;
                    }

                    if (spawnEID == 24 && spawnEnemyAmount >= 3.0f)
                    {
                        createSpawnNum = 3;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 22 && spawnEnemyAmount >= 3.5f)
                    {
                        createSpawnNum = 4;
                        spawnEnemyAmount -= 3.5f;
                    }

                    if (spawnEID == 25 && spawnEnemyAmount >= 3.0f)
                    {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 26 && spawnEnemyAmount >= 3.5f)
                    {
                        createSpawnNum = 2;
                        spawnEnemyAmount -= 3.5f;
                    }

                    if (spawnEID == 27 && spawnEnemyAmount >= 3.0f)
                    {
                        createSpawnNum = 1;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 28 && spawnEnemyAmount >= 3.0f)
                    {
                        createSpawnNum = 1;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 29 && spawnEnemyAmount >= 3.0f)
                    {
                        createSpawnNum = 1;
                        spawnEnemyAmount -= 3;
                    }

                    if (spawnEID == 36 && spawnEnemyAmount >= 2)
                    {
                        createSpawnNum = 18;
                        spawnEnemyAmount -= 2;
                    }


                    // Each spawn point is a random spot in the shrunk bound, keyed as "ai_x_z". A
                    // spot already taken is skipped, so a pick can add fewer points than
                    // createSpawnNum.
                    for (var i = 0; i < createSpawnNum; i++) {
                        var spawnPos = getRndPos (
                            t.position.x - with * 0.5f,
                            t.position.z - height * 0.5f,
                            with, height
                        );

                        var strKey = "ai_" + (spawnPos.x) + "_" + (spawnPos.z);
                        if (!spawnerMap.ContainsKey (strKey)) {
                            spawnerMap.Add (strKey, spawnEID);
                            spawnerList.Add(strKey);
                        }
                    }

                    // safe trap
                    if (loopCount++ > 300) {
                        print ("break loop starCount");
                        break;
                    }
                }
            }
        }


        // Tracks the farthest room placed so far as endRoom.
        if (dist > highestDist) {
            highestDist = dist;
            endRoom = newRoom;
        }

        // Arrows are hidden by zero scale and queued as open exits, and exitArrow ends on the last
        // one.
        foreach (Transform t in newRoom.transform) {
            if (t.tag == "doorArrow") {
                exitArrow = t;

                t.localScale = Vector3.zero;

                genList.Add (t);
            }
        }

        // Read by the door rule of the next room placed.
        prevRoomType = type;

        return newRoom;
    }

    /// <summary>
    /// Marks an ID so spawn and spawnEnemy refuse to recreate it; repeated calls are ignored.
    /// </summary>
    public void addDead(string objectID)
    {
        if (!deadMap.ContainsKey(objectID))
        {
            deadMap.Add(objectID, true);
        }
    }

    /// <summary>
    /// Picks from the enemy types of the last generated room. With Common.Rnd(12) (8 in stage 4),
    /// values up to 5 give small type 1, up to 10 small type 2, and higher values the big type.
    /// </summary>
    public GameObj spawnEnemyRand(string objectID, float x, float z)
    {
        var enemyType = 0;
        var rnd = Common.Rnd(12);
        if (GameUI.stageID == 4)
            rnd = Common.Rnd(8);

        if(rnd <= 5)
        {
            enemyType = enemyTypeSmall1;
        }else if(rnd <= 10)
        {
            enemyType = enemyTypeSmall2;
        }
        else
        {
            enemyType = enemyTypeBig;
        }

        // A pick equal to the spawner type becomes small type 1.
        if (enemyType == enemyTypeSpawner)
            enemyType = enemyTypeSmall1;
                
        print("spawnEnemyRand: " + enemyType);
        return spawnEnemy(objectID, enemyType, x, z);
    }

    /// <summary>
    /// Creates an enemy of enemyType at (x, 0, z) on team 2 with a random yaw, owned by the local
    /// player. Returns null when no map exists, for IDs in deadMap and for IDs already registered.
    /// </summary>
    public GameObj spawnEnemy(string objectID, int enemyType, float x, float z)
    {
        if (rootRoom == null)
        {
            return null;
        }

        // dead object can not respawn
        if (deadMap.ContainsKey(objectID))
        {
            return null;
        }

        if (objectMap.ContainsKey(objectID))
        {
            return null;
        }

        GameObj obj = null;

        var enemyObj = (GameObject) Instantiate (enemyList[enemyType], new Vector3(x, 0, z), Quaternion.identity);
        enemyObj.transform.SetParent(rootRoom.transform);
        obj = enemyObj.GetComponent<GameObj>();
        obj.isSpawn = true;
        obj.teamID = 2;
        obj.enemyType = enemyType;
        enemyObj.transform.eulerAngles = new Vector3(0, Common.RndReal(360), 0);
        obj.angle = enemyObj.transform.eulerAngles.y / 180f * Mathf.PI;
        addObjectID(objectID, enemyObj);
        obj.ownerID = Common.getMyPlayerID();

        return obj;
    }

    /// <summary>
    /// Moves obj onto ground whose height lies between -10 and 1.8 (12 on map 11), probing from 10
    /// units above each candidate. The first candidate is the current position. Each later one is
    /// random within a square of side 2 + i anchored at the nearest 20-unit grid point, so x = 33
    /// anchors at round(1.65) * 20 = 40. Returns false after 10 failed candidates without moving
    /// the transform.
    /// </summary>
    public static bool setValidPos(GameObj obj)
    {
        obj.pos = obj.transform.position;
        var startX = Mathf.RoundToInt(obj.pos.x / 20) * 20;
        var startZ = Mathf.RoundToInt(obj.pos.z / 20) * 20;
        var validPos = new Vector3(obj.pos.x, obj.pos.y, obj.pos.z);
        var maxHeightX = (GameUI.mapID == 11 ? 12 : 1.8f);
        for (float i = 0; i < 10; i++)
        {
            var groundHeight = Common.getGroundHeight4(validPos + Vector3.up * 10, 0.9f);
            if (groundHeight > -10 && groundHeight < maxHeightX)
            {
                obj.pos.x = validPos.x;
                obj.pos.z = validPos.z;
                obj.pos.y = groundHeight;
                obj.transform.position = obj.pos;

                return true;
            }

            float width = 2 + i;
            float height = 2 + i;

            var bigMapPosX = startX + width * 0;
            var bigMapPosZ = startZ + height * 0;
            validPos = new Vector3(bigMapPosX + Common.Rnd(width, obj), maxHeightX, bigMapPosZ + Common.Rnd(height, obj));
        }

        return false;
    }

    /// <summary>
    /// Same search with the smaller 0.4 probe value, plus debug output for the local player. On map
    /// 11 the local player is placed at height 12 instead of the found ground.
    /// </summary>
    public static bool setValidPosSmall(GameObj obj)
    {
        obj.pos = obj.transform.position;
        var startX = Mathf.RoundToInt(obj.pos.x / 20) * 20;
        var startZ = Mathf.RoundToInt(obj.pos.z / 20) * 20;
        var validPos = new Vector3(obj.pos.x, obj.pos.y, obj.pos.z);
        var maxHeightX = (GameUI.mapID == 11 ? 12 : 1.8f);
        for (var i = 0; i < 10; i++)
        {
            var groundHeight = Common.getGroundHeight4(validPos + Vector3.up * 10,0.4f);
            if(obj == Player.GetMyPlayer())
            {
                print("validPos " + validPos + " " + groundHeight);
            }
            if (groundHeight > -10 && groundHeight < maxHeightX)
            {
                obj.pos.x = validPos.x;
                obj.pos.z = validPos.z;
                obj.pos.y = groundHeight;
				if (GameUI.mapID == 11 && obj == Player.GetMyPlayer()) {
					obj.pos.y = maxHeightX;
				}
                obj.transform.position = obj.pos;

                return true;
            }
            var width = 2f + i;
            var height = 2f + i;

            var bigMapPosX = startX + width * 0;
            var bigMapPosZ = startZ + height * 0;

            validPos = new Vector3(bigMapPosX + Common.Rnd(width, obj), maxHeightX, bigMapPosZ + Common.Rnd(height, obj));
        }

        if(obj == Player.GetMyPlayer())
        {
            print("no validPos player "+obj.pos);
        }
        return false;
    }

    /// <summary>
    /// On map 11 this always succeeds at x = -6 + Rnd(12), height 10, z = 36 + Rnd(8). Elsewhere
    /// each candidate is accepted when the ground 1 unit left, right, forward and back lies above
    /// groundHeight - 1 and the centre lies below groundHeight + 2, and the object is then placed 2
    /// units above the centre ground. With groundHeight 0 the four neighbours must be above -1 and
    /// the centre below 2. Up to 20 candidates are tried, growing as in setValidPos.
    /// </summary>
    public static bool setLandingPos(GameObj obj, float groundHeight)
    {
        // The first candidate is obj.pos as stored before it is overwritten from the transform
        // below.
        var validPos = obj.pos;
        if (GameUI.mapID == 11)
        {
            validPos = new Vector3(-6 + Common.Rnd(12, obj), 10, 36 + Common.Rnd(8, obj));
            obj.pos = validPos;
            obj.transform.position = validPos;
            return true;
        }

        obj.pos = obj.transform.position;
        var startX = Mathf.RoundToInt (obj.pos.x / 20) * 20;
        var startZ = Mathf.RoundToInt (obj.pos.z / 20) * 20;

        for (var i = 0; i < 20; i++) {
            // raycast multiple points
            var newPos = Common.getGroundHeight (validPos + Vector3.up * 10);
            var valid1 = Common.getGroundHeight (validPos + Vector3.up * 10 + Vector3.left);
            var valid2 = Common.getGroundHeight (validPos + Vector3.up * 10 + Vector3.right);
            var valid3 = Common.getGroundHeight (validPos + Vector3.up * 10 + Vector3.forward);
            var valid4 = Common.getGroundHeight (validPos + Vector3.up * 10 + Vector3.back);

            if (valid1 > groundHeight - 1.0f && 
                valid2 > groundHeight - 1.0f &&
                valid3 > groundHeight - 1.0f &&
                valid4 > groundHeight - 1.0f &&
                newPos < groundHeight + 2) {                
                obj.pos.x = validPos.x;
                obj.pos.z = validPos.z;
                obj.pos.y = newPos+2;
                obj.transform.position = obj.pos;

                print("landingPos " +obj.pos);
                return true;
            }

            // grow
            float width = 2 + i;
            float height = 2 + i;

            var bigMapPosX = startX + width * 0;
            var bigMapPosZ = startZ + height * 0;

            validPos = new Vector3 (bigMapPosX + Common.Rnd (width, obj), groundHeight, bigMapPosZ + Common.Rnd (height, obj));
        }

        print("no landingPos "+obj.pos);
        return false;
    }

    /// <summary>
    /// Finishes an enemy. rndID = |(int)(x + z)|, so (12.7, -30.2) gives |(int)-17.5| = 17. Spawned
    /// enemies are snapped to ground before their position is stored as spawnPos, then given a
    /// random yaw and parented to the map root. Registering the ID and removing it from spawnerMap
    /// come last; together they mark the spawn point as used, which makes Update drop it from
    /// spawnerList.
    /// </summary>
    public void initEnemy(GameObject objEnemy, string objectID)
    {
        var enemyObj = objEnemy.GetComponent<GameObj>();
        enemyObj.pos = objEnemy.transform.position;
        enemyObj.rndID = Mathf.Abs((int) (enemyObj.pos.x + enemyObj.pos.z));

        // spawn
        if (enemyObj.isSpawn)
        {
            setValidPosSmall(enemyObj);
        }

        // keep track of spawning position, used for enemy respwan
        enemyObj.spawnPos = enemyObj.pos;

        enemyObj.teamID = 2;

        if (enemyObj.isSpawn)
        {
            objEnemy.transform.eulerAngles = new Vector3(0, Common.Rnd(360, enemyObj), 0);

            objEnemy.transform.SetParent(rootRoom.transform);
        }

        enemyObj.angle = objEnemy.transform.eulerAngles.y / 180f * Mathf.PI;
        enemyObj.ownerID = Common.getMyPlayerID();
        addObjectID(objectID, objEnemy);

        spawnerMap.Remove(objectID);
    }

    /// <summary>
    /// Turns a pending spawn point into an enemy: the type comes from spawnerMap, and x and z from
    /// the second and third parts of the "ai_x_z" key. isSpawn is set before initEnemy so the enemy
    /// is grounded and parented there. Returns null when no map exists, for dead IDs and for IDs
    /// already registered.
    /// </summary>
    public GameObj spawn(string objectID)
    {
        if (rootRoom == null)
        {
            return null;
        }

        // dead object can not respawn
        if (deadMap.ContainsKey(objectID))
        {
            return null;
        }

        if (objectMap.ContainsKey(objectID))
        {
            return null;
        }

        var eid = (int) spawnerMap[objectID];

        string[] strArray = objectID.Split('_');

        var x = float.Parse (strArray[1]);
        var z = float.Parse (strArray[2]);
        var enemyObj = (GameObject) Instantiate (enemyList[eid], new Vector3(x, 0, z), Quaternion.identity);

        var obj = enemyObj.GetComponent<GameObj>();
        obj.isSpawn = true;
        initEnemy(enemyObj, objectID);

        // An enemy with maxHP below 10 that appears within 15 units of checkPointPos is despawned
        // at once, yet still returned.
        if (obj.maxHP < 10 && Common.getDist3(checkPointPos,obj.pos) < 15) {
            removeObject (obj);
        }

        return obj;
    }


    /// <summary>
    /// Each game frame scans up to 8 pending spawn points round-robin and sends a spawn request for
    /// any point within 16 units in x and 14 in z of the living local player; in single-player,
    /// receiveSpawn is called directly. It also raises stage clear near exitPos.
    /// </summary>
    private void Update()
    {
        var myPlayer = Player.GetMyPlayer();
        if (GameUI.state != GameUI.ST_GAME)
        {
            frameCount = 0;
        }
        if (GameUI.state == GameUI.ST_GAME)
        {
            frameCount++;

            var spawnMaxCount = 8;
            // Waits until Common.FrameCount is more than 60 frames past joinFrame.
            if (myPlayer != null && myPlayer.hp > 0 && Common.FrameCount() > joinFrame + 60 &&
                spawnerList.Count > 0)
            {
                for (int i = 0; i < spawnMaxCount; i++)
                {
                    spawnerID++;
                    if (spawnerID > spawnerList.Count - 1)
                    {
                        spawnerID = 0;
                    }

                    // Needed because removals below can empty the list partway through the loop.
                    if (spawnerList.Count > 0)
                    {
                        var spawnStrKey = (string)spawnerList[spawnerID];

                        if (spawnerMap.ContainsKey(spawnStrKey))
                        {
                            var strArray = spawnStrKey.Split('_');

                            var strX = float.Parse(strArray[1]);
                            var strZ = float.Parse(strArray[2]);

                            if (Mathf.Abs(strZ - myPlayer.transform.position.z) < 14)
                            {
                                if (Mathf.Abs(strX - myPlayer.transform.position.x) < 16)
                                {
                                    Debug.Log("spawnerList" + spawnerList.Count);
                                    // Stepping the cursor back keeps the entry that slides into
                                    // this slot from being skipped by the next increment; -1
                                    // becomes 0 there.
                                    spawnerList.RemoveAt(spawnerID);
                                    spawnerID -= 1;
                                    Common.GetInstance().sendSpawn(spawnStrKey);
                                    // Outside multiplayer the spawn is received locally right
                                    // after it is sent.
                                    if (!GameUI.isMulti)
                                    {
                                        Debug.Log("receiveSpawn");
                                        Common.GetInstance().receiveSpawn(Common.getMyPlayerID(), spawnStrKey);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A key no longer in spawnerMap has already been turned into an enemy
                            // by initEnemy, so it is dropped from the list.
                            spawnerList.RemoveAt(spawnerID);
                            spawnerID -= 1;
                        }
                    }
                }
            }

            // The stage is cleared once the living player stands in the exit room and no boss is
            // alive.
            if (myPlayer != null && myPlayer.hp > 0 &&
                Common.getDist(myPlayer.transform.position.x - exitPos.x, myPlayer.transform.position.z - exitPos.z) < 10 &&
                (GameUI.bossList.Count == 0 || GameUI.getBossHP() <= 0))
            {
                GameUI.setState(GameUI.ST_STAGECLEAR);
                Common.GetInstance().sendStageClear();
            }
        }   
    }
}
