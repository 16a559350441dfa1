/*
 * Runs the game's menus and match flow from one MonoBehaviour, built around a static integer state
 * machine. Update advances the current state's per-frame logic, and OnGUI draws that state's
 * immediate-mode screens and overlays. setState resets stateFrame, so each state's "stateFrame ==
 * 1" block runs its setup once. Most progress, input and match data sit in static fields that
 * other classes share, reached through the gameUI singleton set in Awake. Progress is written to
 * PlayerPrefs by saveRecord, read back by loadRecord, and copied to a web server by coroutines
 * while logged in. Every button and text field goes through the Lanrazo wrappers, which record its
 * rect in btnList so a game controller can step a selection across the controls drawn on the
 * previous pass.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.Purchasing;

//============================================================
//Attach this script to an empty game object in scene.
//============================================================
public class GameUI : MonoBehaviour
{
	/// <summary>
	/// When true, Update deactivates this object on its next call and returns, so neither the state
	/// machine nor OnGUI runs.
	/// </summary>
	public static bool isDEV = false;
	/// <summary>
	/// saveRecord sets this once every entry of unlockedChars is true; no code here sets it back to
	/// false.
	/// </summary>
	public static bool isAllChatUnlocked = false;
	/// <summary>
	/// Debug switch. When true, Update forces ST_CHOOSESTAGE once a state passes 180 frames. Inside
	/// that state it then picks a random map with Random.Range(1, 11) (maps 1 to 10) and calls
	/// enterStage.
	/// </summary>
	private static bool debugSpawnRoom = false;

	public static int startTime;
	/// <summary>
	/// Set on stage clear to Time.time in milliseconds, truncated to int.
	/// </summary>
	public static int endTime;

    public static bool isCoinDoubler = false;

    public static int enermyKills;

    public GameObject uiDialogBox;
    public GameObject uiDraw;
	public GameObject uiGameOver;
	public GameObject uiShop;
    public GameObject uiShopBtn20000;
    public GameObject uiShopBtn120000;
    public GameObject uiShopBtn640000;
    public GameObject uiShopBtnCoinDouble;
    public Text txtCoins2;
	public Text txtCoins3;
	public GameObject uiStateObj;
	public GameObject uiStateHurt;
	public GameObject uiStageClear;
	public GameObject keyTextObState;
	public GameObject potionTextObState;
	public GameObject heartTextObState;
	public GameObject btnPause;
	public GameObject btnMagic;
	public GameObject btnA;
	public GameObject btnB;
	public GameObject[] btnMagicCharge;
	public GameObject[] btnACharge;
	public GameObject[] btnBCharge;
	public GameObject coinTextObj;
	public GameObject coinTextObjShop;
	public GameObject uiSelect;
	public GameObject uiSelectIAP;
	public GameObject uiSelectPlay;
	public GameObject uiSelectPrice;
	public GameObject fxbtn1;
	public GameObject fxbtnMagic;
	public GameObject JoyStick;
	public GameObject JoyStickBall;

	public static bool isTouchA = false;
	public static bool isTouchB = false;
	public static bool isTouchC = false;
	public static bool isMouseControl = false;
    public static bool isTouchControl = false;
    public static Vector3 mousePosOld;
	public static Vector3 mousePos;
	public static int mouseMoveFrame = 0;
	public static int mousePressFrame0 = 0;
	public static int blockSpamFrame = 0;

	/// <summary>
	/// Current state code, starting at ST_TITLE. Only setState also resets stateFrame and the
	/// cameras; a few paths assign state directly and skip that reset.
	/// </summary>
	public static int state = 7;
	public static int ST_LOBBY = 1;
	public static int ST_GAME = 3;
	public static int ST_GAMEOVER = 4;
	public static int ST_READY = 5;
	public static int ST_STAGECLEAR = 6;
	public static int ST_TITLE = 7;
	public static int ST_SELECT = 8;
	public static int ST_CHOOSESTAGE = 9;
	/// <summary>
	/// Story screens use ST_STORY0 plus an offset. OnGUI treats 10 through 15 as story states, and
	/// Update scripts only offsets 1 and 5.
	/// </summary>
	public static int ST_STORY0 = 10;
	public static int ST_DISCONNECT = 20;
	public static int ST_HEARTPANEL = 21;
	public static int ST_SETTINGS = 22;
	public static int ST_HELP = 23;
	public static int ST_BLACKBOOK = 24;
	public static int ST_LOGIN = 25;
	public static int ST_SIGNUP = 26;
	public static int ST_DRAW = 27;

	/// <summary>
	/// Counts Update passes since the last setState. Update increments it before running the state
	/// logic, so a state's setup block sees 1 on its first pass and OnGUI on that frame also sees
	/// 1.
	/// </summary>
	public static uint stateFrame = 0;
	public Material[] skyBoxList;

	public static int stickCount = 1;
	public static bool isMulti;

	/// <summary>
	/// Ammo count, set every ready frame by level (5, 6 from level 4, 8 from level 9) and lowered
	/// on respawn.
	/// </summary>
	public static int myAmmo = 5;
	public static float aiHPRatio = 1;
	public static int myWeaponType = 0;
	public static int myWeaponLV = 0;
	public static float myDamage = 0;
	public static int myDeath = 0;
	/// <summary>
	/// Indexed by character ID 1 to 4. Save, load and server sync only touch indexes 1 to 4.
	/// </summary>
	public static int[] myLevel = new int[5];
	public static float[] myXP = new float[6];
	/// <summary>
	/// Highest map unlocked, indexed [saveRecordID, characterID]. Stage selection and stage clear
	/// read and write only column 1, whichever character is picked. A value of 12 shows the ending
	/// button.
	/// </summary>
	static public int[,] unlockedStageID = new int[2,5];
	/// <summary>
	/// Deaths per position in PhotonMenu's playerList, subtracted by getLivesCount in multiplayer.
	/// </summary>
	static public int[] playerDeath = new int[10];
	static public int[] playerDamage = new int[10];

	/// <summary>
	/// Two virtual joysticks. ST_READY's first frame zeroes both sticks and sets touchID[0] and
	/// touchID[1] to -1; touchID[2] is left as it was.
	/// </summary>
	public static float[] joyStartX = new float[2];
	public static float[] joyStartY = new float [2];
	public static float[] joyX = new float[2];
	public static float[] joyY = new float [2];
	public static float[] joyAngle = new float[2];
	public static float[] joyDist = new float[2];
	public static int[] joyPress = new int[2];
	public static int[] joyRelease = new int[2];
	public static int[] touchID = new int[3];
	public static float joySize = 150;

	private float oldWidth;
	private float btnWidth;
	private float btnHeight;
	/// <summary>
	/// Shared scroll position. The character carousel uses it in slot units (0 to 7), and the black
	/// book uses it in design pixels (0 to 2786).
	/// </summary>
	public static float scrollX;
	public static float scrollAnchorX;
	/// <summary>
	/// Inertia added to scrollX on frames with no touch, then multiplied by 0.94 each frame.
	/// </summary>
	public static float scrollVelX;
	/// <summary>
	/// Alpha of the full-screen "maskblack" texture that OnGUI draws last. Update moves it 0.02 per
	/// frame toward targetOpacityWhite, so a fade from 1 to 0 takes 50 frames.
	/// </summary>
	public static float opacityWhite;
	public static float targetOpacityWhite;
	/// <summary>
	/// Highest summed boss maxHP seen since the last ST_READY. getBossMaxHP returns it so the
	/// health bar's denominator never shrinks.
	/// </summary>
	public static float maxBossHP;
	public static float maxMidBossHP;
	public static float chargeRatioC;
	public static float chargeRatioB;

	public static ArrayList msgList = new ArrayList ();

	public static int stageID;
	public static int mapID;
	public static int sectionID;
	public static int keyCount;
	public static int keyCountTotalInMap;
	public static int myCharID;
	public static int mySkinID;
	public static int myPetID1;
	public static int myPetID2;
	public static int myHomingID;
	public static float bombAngle;

	/// <summary>
	/// GameObjs registered through setBoss, in registration order. Their summed HP feeds the boss
	/// bar, and a non-empty list changes stage-clear timing and banners.
	/// </summary>
	public static ArrayList bossList = new ArrayList ();
	public static ArrayList midBossList = new ArrayList ();
	public static string bossName;

	public static int playerCount;

	/// <summary>
	/// Shared GUIStyles. Start gives each one the same font and a size. OnGUI changes text color
	/// and alignment on them while drawing, so those settings carry over between draws.
	/// </summary>
	public static GUIStyle centerStyle = new GUIStyle ();
	public static GUIStyle myStyle = new GUIStyle ();
	public static GUIStyle bigStyle = new GUIStyle ();
	public static GUIStyle XLStyle = new GUIStyle ();
	public static GUIStyle mediumStyle = new GUIStyle ();
	public static GUIStyle smallStyle = new GUIStyle ();
	/// <summary>
	/// Ten tint colors. Start copies each into a 1x1 texture in colorTexture at the same index for
	/// DrawQuad.
	/// </summary>
	public static Color[] colors = new Color[10];
	public static float magicCount = 0f;
	/// <summary>
	/// Level cap checked by addXP. OnGUI sets it on every ST_SELECT pass: 11 when isFullUnlock is
	/// set, otherwise 6.
	/// </summary>
	public static int maxLevel = 11;
	public static bool isFullUnlock = false;

	/// <summary>
	/// Flags for modal overlays. When one is up, OnGUI draws it and returns early, so buttons
	/// further down are neither drawn nor added to btnList.
	/// </summary>
	public static bool showUpgrade = false; 
	public static bool showHearts = false;
	public static bool showRatePrompt = false;
	public static bool showCharSkills = false;
	public static bool showRestoreSuccess = false;
    /// <summary>
    /// Shown as a "Please wait" overlay. The server coroutines raise and clear it around each
    /// request, and purchase buttons raise it too.
    /// </summary>
    public static bool showLoading = false;
	public static bool showRoomFull = false;
    public static bool showChatOption = false;

	public static bool isLogin = false;
	/// <summary>
	/// Base address. Each request appends a path that starts with "/".
	/// </summary>
	public string SERVERURL = "http://api.gameserver.example/";
    /// <summary>
    /// Session token returned by login or signup. It is stored under the "serverToken" PlayerPrefs
    /// key and sent in the sharedobject query string.
    /// </summary>
    public string serverToken = string.Empty;
	public static string userName = string.Empty;
	public static string password = string.Empty;
	public static string newUserName = string.Empty;
	public static string newEmail = string.Empty;
	public static string newPassword = string.Empty;
	/// <summary>
	/// A non-empty value shows a message box with msgBoxStr in the login, signup and lobby screens;
	/// the OK button clears it.
	/// </summary>
	public static string msgBoxState = string.Empty;
	public static string msgBoxStr = string.Empty;
	/// <summary>
	/// A non-empty value shows an overwrite question on the signup screen. Both of its buttons only
	/// clear this field.
	/// </summary>
	public static string overwriteMsgBoxState = string.Empty;

	/// <summary>
	/// Raised by the upgrade and permanent-upgrade buttons, together with showLoading.
	/// </summary>
	public static bool isUpgradeBtn = false;
	public static bool isRestorePurchase = false;
	public static bool isPurchase = false;	

	/// <summary>
	/// Persisted settings. The title's erase gesture and the first-run defaults set both to true.
	/// </summary>
	public static bool hasSound = true;
	public static bool hasMusic = true;
	public static bool hasRated = false;
	public static bool isPaused = false; 
	/// <summary>
	/// Typewriter text for story screens. showRunningText stores the string, position and start
	/// frame. OnGUI reveals one character every 4 frames, and setState zeroes the start frame to
	/// hide the text.
	/// </summary>
	private static int runningTextFrame = 0;
	private static int runningTextX = 0;
	private static int runningTextY = 0;
    private string runningTextStr = string.Empty;

    /// <summary>
    /// Background scene object for the current screen. Each state destroys the previous one before
    /// creating or finding its own.
    /// </summary>
    public static GameObject objBG; 
	public GameObject objVillage;
	public GameObject objVillage2;
	public GameObject objTavern;
	public GameObject[] story;

	/// <summary>
	/// Incremented on every title Start press. Every tenth press shows the rating prompt while
	/// hasRated is false. From 3 upward, a player without isFullUnlock sees the hearts panel before
	/// entering a stage.
	/// </summary>
	private static int playCount = 0;

	/// <summary>
	/// Screen width captured in Start before loadRecord runs. The first-run defaults read it to
	/// pick quality 1 on screens wider than 1200 pixels.
	/// </summary>
	private int deviceWidth;
	public static int qualityLevel = 0;
	private int btnMagicPosY;
	private int cheatPress;
	private int erasePress;
	/// <summary>
	/// One 1x1 texture per entry of colors, built in Start and used by DrawQuad.
	/// </summary>
	private Texture2D[] colorTexture = new Texture2D[10];
	private int selectedItemID;

	public static bool isIPad = false;
	public static int showBtnFrame = 0;
	public static int showMagicFrame = 0;
	public static int levelUpFrame = 0;

	public static Vector3 midPointPos = Vector3.zero;
	public static int deleteChatFrame = 0;
	public static float aspectRatio;
	/// <summary>
	/// Rects of every Lanrazo control drawn in the current OnGUI pass, in drawing order. A rect's
	/// index in this list is what controllerSelectedIndex points at. The list is cleared at the
	/// start of each pass.
	/// </summary>
	private List<Rect> btnList = new List<Rect>();
	/// <summary>
	/// Name set by LanrazoSetNextControlName. isKeyboardHit uses it to focus the field whose
	/// on-screen keyboard it opens, then clears it.
	/// </summary>
	private string nextControlName = string.Empty;
	/// <summary>
	/// On-screen keyboard opened for a controller-selected text field. keyboardTextBoxPos records
	/// which field's rect receives its text when done.
	/// </summary>
	private TouchScreenKeyboard keyboard;
	private Rect keyboardTextBoxPos;
	private bool isKeyboardOpened;
    
	private Transform camT;
	private Vector2 currentPositon; 
	private Vector2 deltaPositon; 
	private Vector2 lastPositon; 
    public static Rewired.Player controllerPlayer;
    /// <summary>
    /// Index into btnList of the control the controller has selected. OnGUI wraps it at both ends,
    /// and Update sets a per-state default on the first frame of each state.
    /// </summary>
    private int controllerSelectedIndex = 0;

	private Font myFont;
	public static int saveRecordID = 0;
	/// <summary>
	/// Original scales of the eight carousel models. The 1.5x and 0.9x sizes are taken from these
	/// each frame so the scaling does not compound.
	/// </summary>
	private Vector3[] charSelectObjScales = new Vector3[8];
	/// <summary>
	/// Singleton reference, set in Awake and returned by GetInstance.
	/// </summary>
	public static GameUI gameUI;
	public static GameObject currentRoomBound;
	/// <summary>
	/// Lives for single player. It is read from PlayerPrefs (0 if never saved), reset to
	/// defaultMaxLives on ST_READY when isFullUnlock is set, and raised by one after an ad
	/// continue.
	/// </summary>
	private static int maxLives = 15;
	private static int defaultMaxLives = 15;
	private int startCoins = 100;
	/// <summary>
	/// Unlock flags indexed by skin ID. Index 2 is forced true after every load and reset.
	/// </summary>
	public bool[] unlockedChars = new bool[100];
    public static bool isControllerControl = false;
    /// <summary>
    /// Replaced with new tables in Start. visibleMap is replaced again on each title entry.
    /// </summary>
    public Hashtable visibleMap;
    public Hashtable deathMap;

    /// <summary>
    /// Last parsed response from loadFromServer.
    /// </summary>
    private JSONNode serverGameData;
    private string[] chatOption = new string[6];
    /// <summary>
    /// Tints assigned to GUI.color before drawing masks and dimmed icons.
    /// </summary>
    private Color alpha10 = new Color(1f, 1f, 1f, 0.1f);
    private Color alpha20 = new Color(1f, 1f, 1f, 0.2f);
    private Color alpha30 = new Color(1f, 1f, 1f, 0.3f);
    private Color alpha50 = new Color(1f, 1f, 1f, 0.5f);
    private Color alpha70 = new Color(2f, 2f, 1f, 0.7f);
    private Color alpha100 = new Color(1f, 1f, 1f, 1f);
    private Color brown = new Color(0.3f, 0.2f, 0.1f, 1f);
    private Color darkYellow = new Color(0.8f, 0.7f, 0.5f, 1f);
    /// <summary>
    /// Ring cursor into the coins pool. Starting at -1 makes the first getCoin hand out slot 0.
    /// </summary>
    private int coinIndex = -1;

    /// <summary>
    /// Registers this instance as the singleton. A second instance logs an error but still replaces
    /// the first. Also sets a global physics solver iteration count.
    /// </summary>
    private void Awake()
    {
        if (gameUI != null)
        {
            Debug.LogError("error");
        }

        UnityEngine.Physics.defaultSolverIterations = 3;
        GameUI.gameUI = this;
    }

    /// <summary>
    /// Stops game time while the game view is hidden and restores normal speed when it is shown
    /// again.
    /// </summary>
    private void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
			// Pause the game - we will need to hide
			Time.timeScale = 0;
		} else {
			// Resume the game - we're getting focus again
			Time.timeScale = 1;
		}
	}

    /// <summary>
    /// Hands out pooled coins in round robin and resets each one's physics and pickup state. Once
    /// coinIndex reaches MaxCoinIndex - 1 (99), the next call wraps to slot 0, so slots 0 to 99 are
    /// reused in order and the oldest coin is recycled even if still in play. getCoin itself never
    /// calls SetActive.
    /// </summary>
    public GameObject getCoin()
    {
        if (coinIndex >= MaxCoinIndex-1)
        {
            coinIndex = -1;
        }

        coinIndex++;
        // Start left the collider disabled; it is enabled here so the coin can be picked up.
        coins[coinIndex].GetComponent<SphereCollider>().enabled = true;
        coins[coinIndex].transform.localScale = new Vector3(1, 1, 1);
        // Puts the coin's first child back on layer 0.
        coins[coinIndex].transform.GetChild(0).gameObject.layer = 0; // Default
        coins[coinIndex].GetComponent<Pickup>().vel = Vector3.zero;
        coins[coinIndex].GetComponent<Pickup>().spin = Vector3.zero;
        coins[coinIndex].GetComponent<Pickup>().isFreeCoinUI = false;
        // Calls the pickup's Start again so it reinitialises with the values set above.
        coins[coinIndex].GetComponent<Pickup>().Start();
        return coins[coinIndex];
    }

    /// <summary>
    /// The coins array below is sized from this value during static initialisation, so changing it
    /// later does not resize the pool.
    /// </summary>
    public static int MaxCoinIndex = 100;
    public static GameObject[] coins = new GameObject[MaxCoinIndex + 1];

    /// <summary>
    /// Coin balance, persisted by saveRecord and reset to startCoins by the first-run defaults and
    /// both title hold gestures.
    /// </summary>
    public static int totalCoins = 0;
    /// <summary>
    /// Price that Continue("coins") deducts.
    /// </summary>
    public static int continueCoinsCost = 50;

    
    /// <summary>
    /// Builds the coin pool, measures the screen, loads saved progress, then prepares colors,
    /// textures and fonts. MapManager's instance must already exist, because the pool clones entry
    /// 9 of its itemList.
    /// </summary>
    void Start () {
        GameObject pb = new GameObject();
        pb.name = "coins";

        // Clones go inactive with their colliders off, grouped under one "coins" parent object.
        for (int i = 0; i < GameUI.MaxCoinIndex; i++)
        {
            coins[i] = Instantiate(MapManager.GetInstance().itemList[9]);
            coins[i].name = "pickupcoin1";
            coins[i].SetActive(false);
            coins[i].GetComponent<SphereCollider>().enabled = false;
            coins[i].transform.parent = pb.transform;
        }

        Application.targetFrameRate = 60;
        deviceWidth = Screen.width;

        // A 4:3 screen gives 1.33, which is under 1.4, so isIPad is true and btnMagicPosY is 300.
        // A 16:9 screen gives 1.78, so isIPad is false and btnMagicPosY is 10.
        aspectRatio = (float)Screen.width / (float)Screen.height;
        isIPad = aspectRatio < 1.4f;
        btnMagicPosY = isIPad ? 300 : 10;

        // Runs after deviceWidth is set, because the first-run defaults in loadRecord compare
        // against it.
        loadRecord();

        colors[0] = new Color(0.4f, 0.5f, 1, 1);
        colors[1] = new Color(1, 0.2f, 0.2f, 1);
        colors[2] = new Color(0.3f, 1, 0.2f, 1);
        colors[3] = new Color(1, 1, 0, 1);
        colors[4] = new Color(0.5f, 0, 1, 1);
        colors[5] = new Color(1, 0.5f, 0, 1);
        colors[6] = new Color(0, 1, 0.8f, 1);
        colors[7] = new Color(1, 0.2f, 0.6f, 1);
        colors[8] = new Color(0.7f, 0.5f, 0.2f, 1);
        colors[9] = Color.white;

        // Each 1x1 texture needs Apply after SetPixel before the GPU copy shows the color.
        for (int i = 0; i < 10; i++)
        {
            colorTexture[i] = new Texture2D(1, 1);
            colorTexture[i].SetPixel(0, 0, colors[i]);
            colorTexture[i].Apply();
        }

        // All styles below share this font, loaded from Resources by name.
        myFont = (Font)Resources.Load("Boulder Regular");
        GameUI.centerStyle.font = myFont;
        GameUI.centerStyle.fontSize = 24;
        GameUI.centerStyle.alignment = TextAnchor.UpperCenter;

        GameUI.myStyle.font = myFont;
        GameUI.myStyle.fontSize = 24;
        GameUI.XLStyle.font = myFont;
        GameUI.XLStyle.fontSize = 72;
        GameUI.XLStyle.normal.textColor = Color.white;
        GameUI.bigStyle.font = myFont;
        GameUI.bigStyle.fontSize = 50;
        GameUI.bigStyle.normal.textColor = Color.white;
        GameUI.mediumStyle.font = myFont;
        GameUI.mediumStyle.fontSize = 33;
        GameUI.mediumStyle.normal.textColor = Color.white;
        GameUI.smallStyle.font = myFont;
        GameUI.smallStyle.fontSize = 19;
        GameUI.smallStyle.normal.textColor = Color.white;

        // Starting weapon type until ST_SELECT or ST_LOBBY set the character-based value.
        myWeaponType = 5;
        visibleMap = new Hashtable();
        deathMap = new Hashtable();
    }

    /// <summary>
    /// Starts a new typewriter line. Passing an empty string clears the text on screen while
    /// keeping the timer running.
    /// </summary>
    private void showRunningText(String txt, int x, int y)
    {
        runningTextStr = txt;
        runningTextX = x;
        runningTextY = y;
        runningTextFrame = Common.FrameCount();
    }

    /// <summary>
    /// In single player this returns maxLives. In multiplayer it adds up maxLives of every listed
    /// player whose object exists in MapManager's objectMap under key "p" plus the player ID;
    /// players without an object add nothing.
    /// </summary>
    public static int getMaxLives()
    {
        if (!isMulti)
        {
            return maxLives;
        }
        else
        {
            int sum = 0;
            for (int i = 0; i < PhotonMenu.getInstance().playerList.Count; i++)
            {
                PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
                string k = "p" + pp.ID;
                if (MapManager.GetInstance().objectMap.ContainsKey(k))
                {
                    GameObj gp = (GameObj)MapManager.GetInstance().objectMap[k];
                    sum += gp.maxLives;
                }
            }
            return sum;
        }
    }

    /// <summary>
    /// In single player this returns maxLives minus myDeath. In multiplayer it sums each found
    /// player's maxLives and subtracts playerDeath at every list position, even where no object was
    /// found. For example, two players with 15 lives each and 2 and 1 deaths give 27.
    /// </summary>
    public static int getLivesCount()
    {
        if (!isMulti)
        {
            return maxLives - myDeath;
        }
        else
        {
            int sum = 0;
            for (int i = 0; i < PhotonMenu.getInstance().playerList.Count; i++)
            {
                PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
                string k = "p" + pp.ID;
                if (MapManager.GetInstance().objectMap.ContainsKey(k))
                {
                    GameObj gp = (GameObj)MapManager.GetInstance().objectMap[k];
                    sum += gp.maxLives;
                }
                sum -= playerDeath[i];
            }
            return sum;
        }
    }

    /// <summary>
    /// Display title for map IDs 1 to 11; any other ID gives an empty string. The checks are not in
    /// numeric order, but each ID appears once, so the order does not matter.
    /// </summary>
    private string getMapName(int m)
    {
        if (m == 4)
        {
            return "The Red Keep";
        }
        if (m == 1)
        {
            return "The Baker";
        }
        if (m == 2)
        {
            return "The Sewer";
        }
        if (m == 5)
        {
            return "The Moving Maze";
        }
        if (m == 8)
        {
            return "Wormulon The Gr8";
        }
        if (m == 3)
        {
            return "Forest of Bad Things";
        }
        if (m == 6)
        {
            return "The Mummy's Tomb";
        }
        if (m == 9)
        {
            return "The Inbreeding";
        }
        if (m == 7)
        {
            return "The Arenas";
        }
        if (m == 10)
        {
            return "The corridor";
        }
        if (m == 11)
        {
            return "The Void";
        }
        return string.Empty;
    }

    /// <summary>
    /// Two- or three-line description for the same map IDs, using "\n" breaks for the GUI label;
    /// other IDs give an empty string.
    /// </summary>
    private string getMapDescription(int m)
    {
        if (m == 4)
        {
            return "Echoes of death can be heard from the \nshadowy halls";
        }
        if (m == 1)
        {
            return "He bakes his prisoners in pies. Yum i'll \npay him a visit";
        }
        if (m == 2)
        {
            return "A wizard gone mad hides in the sewer. \nHe’s the king among the rats";
        }
        if (m == 5)
        {
            return "Lovely, I’ll go through there for an \nadventure";
        }
        if (m == 8)
        {
            return "I’ve heard of him... a Crustacian god that \nsunk ships in the Black Sea";
        }
        if (m == 3)
        {
            return "Hmm where next? I’ll build a camp and \nspend the night there"; 
        }
        if (m == 6)
        {
            return "A Dark presence is ahead, the smell of fear \ngrows stronger";
        }
        if (m == 9)
        {
            return "A family of inbred mutant guard the \ninvisible doorway to the rim";
        }
        if (m == 7)
        {
            return "Seven guardians stand between here and \nthe void";
        }
        if (m == 10)
        {
            return "Now deep underground, a hot gust blows \npast, something in the darkness is \ncausing the air to move";
        }
        if (m == 11)
        {
            return "Appointment with the prophet";
        }
        return string.Empty;
    }

    /// <summary>
    /// Lowercase name used to build resource and sound keys such as "skill" + name + n and "char" +
    /// name + "levelup". IDs 1 to 3 have their own names, and every other ID, including 4 and 0,
    /// gets the fallback name.
    /// </summary>
    public static string getCharName(int charID)
    {
        if (charID == 1)
        {
            return "duberry";
        }
        if (charID == 2)
        {
            return "edric";
        }
        if (charID == 3)
        {
            return "bishop";
        }
        return "alyssa";
    }

    /// <summary>
    /// Short skill labels for the pause screen, keyed by character 1 to 4 and skill 1 to 10. Any
    /// other pair gives an empty string.
    /// </summary>
    private string getSkillName(int charID, int skillID)
    {
        if (charID == 1)
        {
            if (skillID == 1)
            {
                return "Bomb";
            }
            if (skillID == 2)
            {
                return "Shield";
            }
            if (skillID == 3)
            {
                return "Mana";
            }
            if (skillID == 4)
            {
                return "Range";
            }
            if (skillID == 5)
            {
                return "Quickfire";
            }
            if (skillID == 6)
            {
                return "Bomb Lv2";
            }
            if (skillID == 7)
            {
                return "Shield Lv2";
            }
            if (skillID == 8)
            {
                return "More Mana";
            }
            if (skillID == 9)
            {
                return "Runner";
            }
            if (skillID == 10)
            {
                return "Fatness";
            }
        }
        if (charID == 2)
        {
            if (skillID == 1)
            {
                return "Turret";
            }
            if (skillID == 2)
            {
                return "Missiles";
            }
            if (skillID == 3)
            {
                return "Mana";
            }
            if (skillID == 4)
            {
                return "Range";
            }
            if (skillID == 5)
            {
                return "Quickfire";
            }
            if (skillID == 6)
            {
                return "Turret Lv2";
            }
            if (skillID == 7)
            {
                return "Missiles Lv2";
            }
            if (skillID == 8)
            {
                return "More Mana";
            }
            if (skillID == 9)
            {
                return "Runner";
            }
            if (skillID == 10)
            {
                return "Good Heart";
            }
        }
        if (charID == 3)
        {
            if (skillID == 1)
            {
                return "Vortex";
            }
            if (skillID == 2)
            {
                return "Rain";
            }
            if (skillID == 3)
            {
                return "Mana";
            }
            if (skillID == 4)
            {
                return "Range";
            }
            if (skillID == 5)
            {
                return "Quickfire";
            }
            if (skillID == 6)
            {
                return "Vortex Lv2";
            }
            if (skillID == 7)
            {
                return "Rain Lv2";
            }
            if (skillID == 8)
            {
                return "More Mana";
            }
            if (skillID == 9)
            {
                return "Runner";
            }
            if (skillID == 10)
            {
                return "Good Heart";
            }
        }
        if (charID == 4)
        {
            if (skillID == 1)
            {
                return "Force Wall";
            }
            if (skillID == 2)
            {
                return "Heal";
            }
            if (skillID == 3)
            {
                return "Mana";
            }
            if (skillID == 4)
            {
                return "Range";
            }
            if (skillID == 5)
            {
                return "Quickfire";
            }
            if (skillID == 6)
            {
                return "Wall Lv2";
            }
            if (skillID == 7)
            {
                return "Heal Lv2";
            }
            if (skillID == 8)
            {
                return "More Mana";
            }
            if (skillID == 9)
            {
                return "Nippy";
            }
            if (skillID == 10)
            {
                return "Fat Cheeks";
            }
        }
        return string.Empty;
    }

	/// <summary>
	/// Clears weapon upgrades and pets. The weapon type is 21 + (myCharID - 1) * 3, so characters 1
	/// to 4 get 21, 24, 27 and 30.
	/// </summary>
	private void clearWeapons() {
		myWeaponLV = 0;
		myWeaponType = 21 + (myCharID - 1) * 3;
		myPetID1 = myPetID2 = 0;
		myHomingID = 0;
	}

	/// <summary>
	/// Shows the level-up banner. The text is chosen from the character's level after addXP has
	/// incremented it. A level outside 1 to 10 leaves txt empty, so the banner reads only "LEVEL
	/// UP!".
	/// </summary>
	public static void doLevelUp() {
		string txt = string.Empty;
		if(myCharID == 1) {
			if(myLevel[myCharID] == 1) {
				txt = "Press [B] to throw a bomb";
			}
			if(myLevel[myCharID] == 2) {
				txt = "Press [Magic] to cast a force shield that \nrepels enemies and keeps allies safe";
			}
			if(myLevel[myCharID] == 3) {
				txt = "Permanent +1 mana (Total 5)";
			}
			if(myLevel[myCharID] == 4) {
				txt = "Increased sword throwing range";
			}
			if(myLevel[myCharID] == 5) {
				txt = "Increased sword throwing rate";
			}
			if(myLevel[myCharID] == 6) {
				txt = "Bigger blast radius and damage";
			}
			if(myLevel[myCharID] == 7) {
				txt = "Increased protective radius and duration";
			}
			if(myLevel[myCharID] == 8) {
				txt = "Permanent +2 mana (Total 7)";
			}
			if(myLevel[myCharID] == 9) {
				txt = "Increased walk speed";
			}
			if(myLevel[myCharID] == 10) {
				txt = "Increased HP. Good for an extra hit";
			}
		}
		
		if(myCharID == 2) {
			if(myLevel[myCharID] == 1) {
				txt = "Press [B] to deploy a turret";
			}
			if(myLevel[myCharID] == 2) {
				txt = "Press [Magic] to launch a volley of homing missiles";
			}
			if(myLevel[myCharID] == 3) {
				txt = "Permanent +1 mana (Total 5)";
			}
			if(myLevel[myCharID] == 4) {
				txt = "Increased gunfire range";
			}
			if(myLevel[myCharID] == 5) {
				txt = "Increased gunfire rate";
			}
			if(myLevel[myCharID] == 6) {
				txt = "Increased turret damage and duration";
			}
			if(myLevel[myCharID] == 7) {
				txt = "Launch two volleys of homing missiles";
			}
			if(myLevel[myCharID] == 8) {
				txt = "Permanent +2 mana (Total 7)";
			}
			if(myLevel[myCharID] == 9) {
				txt = "Increased walk speed";
			}
			if(myLevel[myCharID] == 10) {
				txt = "Increased HP. Good for an extra hit";
			}
		}
		
		if(myCharID == 3) {
			if(myLevel[myCharID] == 1) {
				txt = "Press [B] to cast a vortex that slows and weakens enemies";
			}
			if(myLevel[myCharID] == 2) {
				txt = "Press [Magic] to set fire to the rain";
			}
			if(myLevel[myCharID] == 3) {
				txt = "Permanent +1 mana (Total 5)";
			}
			if(myLevel[myCharID] == 4) {
				txt = "Increased arrow range";
			}
			if(myLevel[myCharID] == 5) {
				txt = "Increased arrow fire rate";
			}
			if(myLevel[myCharID] == 6) {
				txt = "Increased vortex size and duration";
			}
			if(myLevel[myCharID] == 7) {
				txt = "Increased rain damage and duration";
			}
			if(myLevel[myCharID] == 8) {
				txt = "Permanent +2 mana (Total 7)";
			}
			if(myLevel[myCharID] == 9) {
				txt = "Increased walk speed";
			}
			if(myLevel[myCharID] == 10) {
				txt = "Increased HP.  Good for an extra hit";
			}
		}
		
		if(myCharID == 4) {
			if(myLevel[myCharID] == 1) {
				txt = "Press [B] to cast a force wall, damaging and blocking enemies";
			}
			if(myLevel[myCharID] == 2) {
				txt = "Press (Magic) to heal an area. Stay inside to keep healing";
			}
			if(myLevel[myCharID] == 3) {
				txt = "Permanent +1 mana (Total 5)";
			}
			if(myLevel[myCharID] == 4) {
				txt = "Increased axe throwing range";
			}
			if(myLevel[myCharID] == 5) {
				txt = "Increased axe throwing rate";
			}
			if(myLevel[myCharID] == 6) {
				txt = "Increased force wall length and duration.";
			}
			if(myLevel[myCharID] == 7) {
				txt = "Increased heal radius and duration.";
			}
			if(myLevel[myCharID] == 8) {
				txt = "Permanent +2 mana (Total 7)";
			}
			if(myLevel[myCharID] == 9) {
				txt = "Increased walk speed";
			}
			if(myLevel[myCharID] == 10) {
				txt = "Increased HP.  Good for an extra hit.";
			}
		}


		// ui[0] of the uiState component is the banner text. Its animation is replayed on every
		// level-up.
		GameUI.GetInstance().uiStateObj.GetComponent<uiState>().ui[0].SetActive(true); //levelup text
        GameUI.GetInstance().uiStateObj.GetComponent<uiState>().ui[0].GetComponent<Text>().text = "LEVEL UP! \n" + txt;
		GameUI.GetInstance().uiStateObj.GetComponent<uiState>().ui[0].GetComponent<Animation>().Play();

		// The icon resource is "skill" + getCharName(id) + (level - 1). For character 2 reaching
		// level 3, that is "skill" + getCharName(2) + "2".
		Sprite skillIcon = (Sprite)Resources.Load<Sprite>("skill" + getCharName(myCharID) + (myLevel[myCharID] - 1));
		GameUI.GetInstance().uiStateObj.GetComponent<uiState>().ui[1].GetComponent<Image>().overrideSprite = skillIcon;
	}
	
	/// <summary>
	/// Adds XP to the current character and returns the XP left over. At or above maxLevel it
	/// zeroes XP instead. A level-up needs XP strictly above getMaxXP of the current level, and one
	/// call raises at most one level. For example, at level 1 (threshold 300), 250 + 100 = 350
	/// leaves 50 XP at level 2, while 250 + 50 = 300 stays at level 1.
	/// </summary>
	public static float addXP(float val) {
		if(myLevel[myCharID] >= maxLevel) {
			myXP[myCharID] = 0;
			return myXP[myCharID];
		}
		
		myXP[myCharID] += val;
		if(myXP[myCharID] > getMaxXP(myLevel[myCharID])) {
			myXP[myCharID] -= getMaxXP(myLevel[myCharID]);
			myLevel[myCharID]++;
			// The local player object is updated only if it exists. Level 2 then arms showBtnFrame
			// and level 3 arms showMagicFrame, both at the current frame.
			if(Player.GetMyPlayer())
				Player.GetMyPlayer().level = myLevel[myCharID];
			
			levelUpFrame = Common.FrameCount();
			doLevelUp();
			Player.GetMyPlayer().updateStats();
			if(myLevel[myCharID] == 2) {
				showBtnFrame = Common.FrameCount() + 0;
			}
			if(myLevel[myCharID] == 3) {
				showMagicFrame = Common.FrameCount() + 0;
			}
			// Saves on every level-up, which also uploads to the server while logged in.
			GetInstance().saveRecord();
			
			Common.PlayForcedSound("char" + getCharName(myCharID) + "levelup");
		}
		return myXP[myCharID];
	}
	
	/// <summary>
	/// Linear threshold, -200 + 500 * level: level 1 needs 300, level 2 needs 800, level 5 needs
	/// 2300. Level 0 would give -200.
	/// </summary>
	public static int getMaxXP(int lv) {
		int sum = -200 + lv * 500;
		return sum;
	}
	
	//-------------------------------------
	// get mapID by stage and sub stageID
	//-------------------------------------
	private int getMapID(int s, int partID) {
		if(s == 1) {
			return partID; //1,2,3
		}
		if(s == 2) {
			return 2 + partID; //4,5,6
		}
		if(s == 3) {
			return 5 + partID; //7,8,9
		}
		{
			return 8 + partID; //10,11,12
		}
	}

#region savedata

    /// <summary>
    /// Writes all local progress to PlayerPrefs. Each unlockedChars entry gets its own key, so 100
    /// keys are written. The unlocked entries are counted, and isAllChatUnlocked is raised when
    /// every one is true. While logged in, the server upload starts as a coroutine that finishes on
    /// later frames; PlayerPrefs.Save runs right away.
    /// </summary>
    public void saveRecord()
    {
        PlayerPrefs.SetInt("maxLives", maxLives);
        PlayerPrefs.SetInt("qualityLevel", qualityLevel);
        PlayerPrefs.SetInt("isLogin", isLogin ? 1 : 0);
        PlayerPrefs.SetInt("hasRated", hasRated ? 1 : 0);
        PlayerPrefs.SetInt("hasSound", hasSound ? 1 : 0);
        PlayerPrefs.SetInt("hasMusic", hasMusic ? 1 : 0);
        PlayerPrefs.SetInt("playCount", playCount);
        PlayerPrefs.SetInt("totalCoins", totalCoins);
        for (int i = 1; i <= 4; i++)
        {
            PlayerPrefs.SetInt("myLevel" + i, myLevel[i]);
            PlayerPrefs.SetFloat("myXP" + i, myXP[i]);
            PlayerPrefs.SetInt("unlockedStageID0_" + i, unlockedStageID[0, i]);
            PlayerPrefs.SetInt("unlockedStageID1_" + i, unlockedStageID[1, i]);
        }
        PlayerPrefs.SetInt("isFullUnlock", isFullUnlock ? 1 : 0);

        int count = 0;
        for (int i = 0; i < unlockedChars.Length; i++)
        {
            PlayerPrefs.SetInt("unlockedChars" + i, unlockedChars[i] ? 1 : 0);
            if (unlockedChars[i])
            {
                count++;
            }
        }
        PlayerPrefs.SetInt("mySkinID", mySkinID);

        if (unlockedChars.Length == count)
        {
            isAllChatUnlocked = true;
        }
        if (isLogin)
        {
            StartCoroutine(saveToServer());
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads progress back. Missing keys read as 0, so a myLevel[1] below 1 marks a first run and
    /// brings in defaults. Each stored XP value is capped at its level's threshold. For example,
    /// 900 XP saved at level 2 becomes 800.
    /// </summary>
    private void loadRecord()
    {
        maxLives = PlayerPrefs.GetInt("maxLives");
        qualityLevel = PlayerPrefs.GetInt("qualityLevel");
        isLogin = PlayerPrefs.GetInt("isLogin") > 0;
        hasRated = PlayerPrefs.GetInt("hasRated") > 0;
        hasSound = PlayerPrefs.GetInt("hasSound") > 0;
        hasMusic = PlayerPrefs.GetInt("hasMusic") > 0;
        playCount = PlayerPrefs.GetInt("playCount");
        totalCoins = PlayerPrefs.GetInt("totalCoins");
        for (int i = 1; i <= 4; i++)
        {
            myLevel[i] = PlayerPrefs.GetInt("myLevel" + i);
            myXP[i] = PlayerPrefs.GetFloat("myXP" + i);
            if (myXP[i] > getMaxXP(myLevel[i]))
            {
                myXP[i] = getMaxXP(myLevel[i]);
            }

            unlockedStageID[0, i] = PlayerPrefs.GetInt("unlockedStageID0_" + i);
            unlockedStageID[1, i] = PlayerPrefs.GetInt("unlockedStageID1_" + i);
        }
        isFullUnlock = PlayerPrefs.GetInt("isFullUnlock") > 0;
        if (myLevel[1] < 1)
        {
            print("init record");
            for (int i = 1; i <= 4; i++)
            {
                myLevel[i] = 1;
                myXP[i] = 0;
                unlockedStageID[0, i] = 1;
                unlockedStageID[1, i] = 1;
                // Runs on each of the four loop passes with the same value, giving the new save
                // startCoins.
                totalCoins = startCoins;
            }

            hasSound = hasMusic = true;
            qualityLevel = 0;
            if (deviceWidth > 1200)
            {
                qualityLevel = 1;
            }

            unlockedChars[2] = true; //not locked.  must be set true
            isFullUnlock = false;
        }
        // Always reloads every unlock flag from PlayerPrefs, which replaces the first-run value
        // set above; the forced unlock of index 2 below is what keeps it.
        for (int i = 0; i < unlockedChars.Length; i++)
        {
            unlockedChars[i] = PlayerPrefs.GetInt("unlockedChars" + i) == 1;
        }
        unlockedChars[2] = true; //not locked.  must be set true

        mySkinID = PlayerPrefs.GetInt("mySkinID");
        // The token is stored separately by the login and signup coroutines, not by saveRecord.
        serverToken = PlayerPrefs.GetString("serverToken");
    }
#endregion
    /// <summary>
    /// Changes the shared GUI.skin box background, so every later GUI.Box in the same skin uses
    /// this color until it is changed again.
    /// </summary>
    private void DrawQuad(Rect position,int colorID) {
		GUI.skin.box.normal.background = colorTexture[colorID];
		GUI.Box(position, GUIContent.none);
	}

	/// <summary>
	/// Registers a boss for the health bar and ignores duplicates. On the first boss, it finds the
	/// listed player closest to the boss and moves the local player to that position, then switches
	/// to boss music. The search starts with the local player as the candidate, but any found
	/// player within 9999999 units replaces it.
	/// </summary>
	public static void setBoss(GameObj obj, string name) {
		if(bossList.Contains(obj)) {
			return;
		}
		obj.isBoss = true;
		bossName = name;
		bossList.Add(obj);


		
		if(bossList.Count == 1)  { //first boss
			//find nearest player to warp
			float minDist = 9999999;
			GameObj nearestPlayer = null;
			if(Player.GetMyPlayer()) 
			    nearestPlayer = Player.GetMyPlayer();
			for(int i = 0; i < PhotonMenu.getInstance().playerList.Count;i++ ) {
				PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
				string k = "p" + pp.ID;
				if(MapManager.GetInstance().objectMap.ContainsKey(k)) {
					GameObj gp = (GameObj)MapManager.GetInstance().objectMap[k];
					if(gp) {
						float dist = Common.getDist3(gp.pos, obj.pos);
					if(dist < minDist) {
						minDist = dist;
						nearestPlayer = gp;
					}
				}	
				}
			}
			if(nearestPlayer) {
				Player pl = Player.GetMyPlayer();
				Player pl2 = Player.GetMyPlayer();
				Vector3 plTargetPos = nearestPlayer.pos;
				
				// Transform, validPos and pos are all set, so the teleport sticks. respawnPlayer
				// later warps to validPos.
				Player.GetMyPlayer().transform.position = plTargetPos;
			    pl2.validPos = plTargetPos;
                pl.pos = plTargetPos;
			}
			
			Common.PlayMusic("bossbgm");	
			
		}
	}
	
	/// <summary>
	/// Same flow as setBoss for mid-bosses, without setting isBoss, changing music or updating
	/// validPos.
	/// </summary>
	public static void setMidBoss(GameObj obj, string name) {
		if(midBossList.Contains(obj)) {
			return;
		}
		bossName = name;
		midBossList.Add(obj);
		
		if(midBossList.Count == 1)  { //first boss
			//find nearest player to warp
			float minDist = 9999999;
			GameObj nearestPlayer = null;
			if(Player.GetMyPlayer())
				nearestPlayer = Player.GetMyPlayer();
            for (int i = 0; i < PhotonMenu.getInstance().playerList.Count; i++)
            {
                PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
                string k = "p" + pp.ID;
				if(MapManager.GetInstance().objectMap.ContainsKey(k)) {
					GameObj gp = (GameObj)MapManager.GetInstance().objectMap[k];
                    if (gp)
                    {
                        float dist = Common.getDist3(gp.pos, obj.pos);
                        if (dist < minDist)
                        {
                            minDist = dist;
							nearestPlayer = gp;
						}
					}
				}
			}
			if(nearestPlayer) {
				Player pl = Player.GetMyPlayer();
				Vector3 plTargetPos = nearestPlayer.pos;
				
				Player.GetMyPlayer().transform.position = plTargetPos;
				pl.pos = plTargetPos;
			}
		}
	}

	/// <summary>
	/// Adds up the positive HP of non-null bosses, so dead or destroyed bosses add nothing.
	/// </summary>
	public static float getBossHP() {
		float sum = 0;
		for(int i = 0; i < bossList.Count; i++) {
			GameObj o = (GameObj)bossList[i];
			if(o != null && o.hp > 0) {
				sum += o.hp;
			}
		}
		if(sum < 0)
			sum = 0;
		return sum;
	}
	
	/// <summary>
	/// Adds up boss maxHP with a floor of 1 and keeps the highest total since ST_READY. For
	/// example, two bosses of 500 give 1000, and after one is destroyed the live sum is 500 but
	/// 1000 is still returned.
	/// </summary>
	public static float getBossMaxHP() {
		float sum = 0;
		for(int i = 0; i < bossList.Count; i++) {
			GameObj o = (GameObj)bossList[i];
			if(o != null && o.maxHP > 0) {
				sum += o.maxHP;
			}
		}
		if(sum < 1) 
			sum = 1;
		if(sum >= maxBossHP)
			maxBossHP = sum;
		
		return maxBossHP;
	}

	/// <summary>
	/// Mid-boss counterpart of getBossHP.
	/// </summary>
	public static float getMidBossHP() {
		float sum = 0;
		for(int i = 0; i < midBossList.Count; i++) {
			GameObj o = (GameObj)midBossList[i];
			if(o != null && o.hp > 0) {
				sum += o.hp;
			}
		}
		if(sum < 0)
			sum = 0;
		return sum;
	}
	
	/// <summary>
	/// Mid-boss counterpart of getBossMaxHP, using maxMidBossHP as the high-water mark.
	/// </summary>
	public static float getMidBossMaxHP() {
		float sum = 0;
		for(int i = 0; i < midBossList.Count; i++) {
			GameObj o = (GameObj)midBossList[i];
			if(o != null && o.maxHP > 0) {
				sum += o.maxHP;
			}
		}
		if(sum < 1) 
			sum = 1;
		if(sum >= maxMidBossHP)
			maxMidBossHP = sum;
		
		return maxMidBossHP;
	}

	public static int getPlayerCount() {
		return PhotonMenu.getInstance().playerList.Count;
	}
	
	public static GameUI GetInstance() {
		return GameUI.gameUI;
	}

	/// <summary>
	/// Switches state and clears per-state timers: the typewriter start frame, pause and
	/// stateFrame. Only the camera whose index equals qualityLevel is enabled. Outside the four
	/// in-game states, wallpaper sprites and effect objects are hidden. Time.timeScale is left
	/// unchanged.
	/// </summary>
	public static void setState(int newState)
	{
        runningTextFrame = 0;
		state = newState;
		isPaused = false;
		stateFrame = 0;
		for (int i = 0; i < MyCamera.getInstance().cameraList.Length; i++)
		{
			MyCamera.getInstance().cameraList[i].GetComponent<Camera>().enabled = qualityLevel == i;
		}
		if(state != ST_GAME && 
		   state != ST_READY &&
		   state != ST_GAMEOVER &&
		   state != ST_STAGECLEAR) {
			for(int i = 0; i < MyCamera.getInstance().wallPaper.Length; i++) {
				if(MyCamera.getInstance().wallPaper[i])
					MyCamera.getInstance().wallPaper[i].GetComponent<SpriteRenderer>().enabled = false;
			}
			
			for(int i = 0; i < MyCamera.getInstance().fxList.Length; i++) {
				if(MyCamera.getInstance().fxList[i])
					MyCamera.getInstance().fxList[i].SetActive(false);
			} 
		}
	}

	// Update is called once per frame
	public void Update()
	{
        // Rewired may not be ready at Start, so the player 0 handle is fetched on the first frame
        // it is available.
        if (Rewired.ReInput.isReady && controllerPlayer == null)
        {
            controllerPlayer = Rewired.ReInput.players.GetPlayer(0);
        }

        if (isDEV)
        {
            if (gameObject.GetActive() == true)
            {
                gameObject.SetActive(false);
            }
            return;
        }
        // Nothing advances, not even stateFrame, until MapManager reports ready.
        if (!MapManager.isReady)
        {
            return;
        }

        if (gameObject.GetActive() == false) {
			return;
		}

		// While the shop is open, game time stops and the two coin pack labels show localized
		// prices from the Unity IAP store. The first pack's button is shown only while an ad is
		// ready.
		if (uiShop.GetActive()) {
			Time.timeScale = 0;
			if(Purchaser.m_StoreController != null && Purchaser.m_StoreController.products != null)
			{
				if (Purchaser.m_StoreController.products.WithID(Purchaser.kProductIDConsumable120) != null)
				{
					txtCoins2.text = Purchaser.m_StoreController.products.WithID(Purchaser.kProductIDConsumable120).metadata.localizedPriceString;
				}

				if (Purchaser.m_StoreController.products.WithID(Purchaser.kProductIDConsumable640) != null)
				{
					txtCoins3.text = Purchaser.m_StoreController.products.WithID(Purchaser.kProductIDConsumable640).metadata.localizedPriceString;
				}
			}

			if (UnityEngine.Advertisements.Advertisement.IsReady() != uiShopBtn20000.GetActive()) {
				uiShopBtn20000.SetActive( UnityEngine.Advertisements.Advertisement.IsReady());
			}
		}
		else {
			// Runs every frame the shop is closed, so a timeScale of 0 set elsewhere lasts only
			// until the next Update. The single-player pause screen sets 0 again on each OnGUI
			// pass.
			Time.timeScale = 1;
		}
		
		// Game over and shop return before stateFrame is incremented, so state timers freeze while
		// either is open.
		if (uiGameOver.GetActive()) {
			return;
		}
		
		if (uiShop.GetActive()) {
			return;
		}

        if (Rewired.ReInput.isReady && Rewired.ReInput.controllers.joystickCount > 0)
        {
            isControllerControl = true;
        }
        else
        {
            isControllerControl = false;
        }

        // First pass after a state change: the controller selection starts at a fixed control
        // index. On the title, index 4 is Start (after settings, help, blackbook and login). On
        // stage choice, index 12 follows the back button and the eleven map buttons, which is
        // Start unless the ending button is shown.
        if (GameUI.stateFrame == 0)
        {
            controllerSelectedIndex = 0;
            if (state == ST_CHOOSESTAGE)
            {
                controllerSelectedIndex = 12;
            }
            else if (state == ST_TITLE)
            {
                controllerSelectedIndex = 4;
            }
        }
		
		stateFrame ++;

		mousePos = Input.mousePosition;
		// Any mouse movement refreshes mouseMoveFrame. On non-mobile platforms, mouse control
		// stays active for 600 frames (10 seconds at 60 fps) after the last movement.
		float mouseDist = Common.getDist3(mousePos - mousePosOld);
		if(mouseDist > 0) {
			mouseMoveFrame = Common.FrameCount();
		}
        isTouchControl = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
		isMouseControl = !isTouchControl && mouseMoveFrame > Common.FrameCount() - 600;
		mousePosOld = mousePos;
		
		// The settings screen keeps the previous background for 60 frames, then destroys it.
		if(state == ST_SETTINGS && stateFrame == 60) {
			DestroyObject(objBG); //destory after fading
		}
		//------------------------------
		// title
		//------------------------------
		if(state == ST_TITLE) {
			// Title setup: hides the HUD, sets isFullUnlock, applies quality level 6 +
			// qualityLevel, and clears rooms and visibility. It also fades in from black, starts
			// menu music, sets a 1200x750 window, reuses or creates the village scene and turns
			// every game camera off.
			if(stateFrame == 1) {
				gameUI.uiStateObj.SetActive(false);
				isFullUnlock = true;
				RenderSettings.skybox = skyBoxList[0];
				QualitySettings.SetQualityLevel(6 + qualityLevel, true);
				visibleMap = new Hashtable();
				MapManager.GetInstance().removeRooms();
				MapManager.GetInstance().roomMap = new Hashtable();
				saveRecordID = 0;
				opacityWhite = 1;
				targetOpacityWhite = 0;
				Common.LoadMusic("bossbgm");
				Common.PlayMusic("bgm0");
                Screen.SetResolution(1200, 750, false);

                DestroyObject(objBG);
				objBG = GameObject.Find("village");
				if(!objBG)
					objBG = (GameObject)Instantiate(objVillage,new Vector3(0, 0, 0), Quaternion.identity);

				
				for(int i = 0; i < MyCamera.getInstance().cameraList.Length; i++) {
					MyCamera.getInstance().cameraList[i].GetComponent<Camera>().enabled = false;
				}
			}
			// Pressing in the middle band (x between 300 and 900) counts as btn1 above y 375 and
			// as btn2 below it. Mouse and touch y both count up from the bottom, so btn1 is the
			// upper half.
			bool btn1 = false;
			bool btn2 = false;
			if(Input.GetMouseButton(0) && mousePos.x > 300 && mousePos.x < 900) {
				if(mousePos.y > 375 && mousePos.y < 750) {
					btn1 = true;
				} else {
					btn2 = true;
				}
			}
			//----------------------
			//  touch control
			//----------------------
			if(Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if(touch.position.x > 300 && touch.position.x < 900)
				{
					if(touch.position.y > 375 && touch.position.y < 750)
					{
						btn1 = true;
					}
					else
					{
						btn2 = true;
					}
				}
			}
            // A controller's "CHEAT" button also counts as btn1.
            if (Rewired.ReInput.isReady && GameUI.isControllerControl && controllerPlayer.GetButton("CHEAT"))
            {
                btn1 = true;
            }
            if (btn1)
			{
				cheatPress++;
			}
			else
			{
				cheatPress = 0;
			}
			// The check is for exactly 480 held frames (8 seconds at 60 fps), so it fires once per
			// hold. It opens every map to 12, sets every character to level 8, resets coins and
			// saves.
			if(cheatPress == 480) {
				opacityWhite = 1;
				for(int i = 1; i <= 4; i++) {
					unlockedStageID[0, i] = 12;
					unlockedStageID[1, i] = 12;
					myLevel[i] = 8;
				}
                totalCoins = startCoins;
                saveRecord();
            }
			if(btn2) {
				erasePress++;
			}
			else
			{
				erasePress = 0;
			}
			// Holding btn2 for 480 frames deletes all PlayerPrefs, restores the defaults in
			// memory, then saves them again with saveRecord.
			if(erasePress == 480) {
				PlayerPrefs.DeleteAll();
				opacityWhite = 1;
				for(int i = 1; i <= 4; i++) {
					myLevel[i] = 1;
					myXP[i] = 0;
					unlockedStageID[0, i] = 1;
					unlockedStageID[1, i] = 1;
				}
				qualityLevel = 0;
				if(deviceWidth > 1200)
					qualityLevel = 1;
				playCount = 0;
				
				hasRated = false;
				isFullUnlock = false;
				
				totalCoins = startCoins;
                
                for (int i = 0; i < unlockedChars.Length; i++) {
					unlockedChars[i] = false;
				}
				unlockedChars[2] = true; //not locked.  must be set true
				
				saveRecord();
			}
		}
		
		if(state == ST_SELECT) {

			// Selection setup: the tavern scene is created, and eight character models are spawned
			// from charList two units apart in front of the camera. They are parented under objBG,
			// so destroying the background removes them as well.
			if(stateFrame == 1) {
				showUpgrade = false;
				showCharSkills = false;
				opacityWhite = 1;
				targetOpacityWhite = 0;
				DestroyObject(objBG);
				objBG = (GameObject)Instantiate(objTavern, new Vector3(0, 0, 0), Quaternion.Euler(270, 180, 0));
				myWeaponLV = 1;
				myWeaponType = 21 + (myCharID - 1) * 3;
					
				myPetID2 = 0;
				myPetID1 = 0;
				myHomingID = 0;
				
				GameObject charSelectObjsCon = new GameObject();
				charSelectObjsCon.name = "charSelectObjs";
				charSelectObjsCon.transform.parent = objBG.transform;
				
				camT = GameObject.Find("Main Camera").GetComponent<Camera>().transform;
				for(int i = 0; i < 8; i++) {
					GameObject obj = (GameObject)Instantiate(MapManager.GetInstance().charList[i], (camT.position + camT.forward * 5) + camT.right * i * 2 - camT.up, Quaternion.Euler(0, 0, 0));
					Player pl = obj.GetComponent<Player>();
					pl.enabled = false;
					obj.transform.localRotation = Quaternion.Euler(new Vector3(350, 0, 0));
					obj.transform.parent = charSelectObjsCon.transform;
					charSelectObjScales[i] = obj.transform.localScale;
				}
				
				// If the saved skin is locked, scrollX jumps to the first unlocked index minus
				// one. With only index 2 unlocked, that is slot 1, which OnGUI maps to character 2
				// and skin 2.
				if(unlockedChars[mySkinID] == false) {
					for(int i = 0; i < unlockedChars.Length; i++) {
						if(unlockedChars[i] == true) {
							scrollX = i - 1;
							break;
						}
					}
				}
			}

            // Touch drag scrolls by screen distance in inches: a 100 px swipe left on a 200 dpi
            // screen adds 0.5 slots. The velocity is set to twice that per frame. On a Began phase
            // the delta is zero, so it only resets the anchor.
            for (int touch = 0; touch <  Input.touchCount; touch ++) {
				Touch t = Input.GetTouch(touch);
				if (t.phase == TouchPhase.Began)
				{	
					currentPositon =  t.position;
					lastPositon = currentPositon;
					deltaPositon = currentPositon-lastPositon;
					scrollX -= deltaPositon.x/Screen.dpi;
				}   
				if (t.phase == TouchPhase.Moved)
				{   
					currentPositon =  t.position;
					deltaPositon = currentPositon-lastPositon;
					lastPositon = currentPositon;
					scrollX -= deltaPositon.x/Screen.dpi;
					scrollVelX =  -deltaPositon.x/(Screen.dpi/2);
				}   
			}

			// Inertia is applied only while no finger is down, and decays by 6% each frame.
			if(Input.touchCount <= 0) {
				scrollX += scrollVelX;
			}
			scrollVelX *= 0.94f;

            if (Input.touchCount > 0)
            {

            }
            else if(Rewired.ReInput.isReady && isControllerControl)
            {
                // A controller's horizontal axis moves up to 30 slots per frame; the clamp below
                // keeps the result in range.
                float axisH = controllerPlayer.GetAxis("Horizontal");
                scrollX += axisH * 30;
            }
            else if (isMouseControl && Input.GetMouseButtonDown(0))
			{
				currentPositon = (Vector2)Input.mousePosition;
				lastPositon = currentPositon;
				deltaPositon = currentPositon - lastPositon;
				// Mouse press only sets the drag anchor; the delta is zero on this frame.
				scrollX += deltaPositon.x / 20;
            }
			else if (isMouseControl && Input.GetMouseButton(0))
			{
				currentPositon = (Vector2)Input.mousePosition;
				deltaPositon = currentPositon - lastPositon;
				lastPositon = currentPositon;
				// While the button is held, each 20 px of mouse movement moves one slot.
				scrollX += deltaPositon.x / 20;
			}
			else
            {
				// With no input held, the position snaps to the nearest whole slot, which lets the
				// exact-equality checks below find the centered model.
				scrollX = Mathf.Round(scrollX);
            }

            //limit boundary
            if (scrollX < 0)
			{
				scrollX = 0;
			}
			if (scrollX > 7)
			{
				scrollX = 7;
			}
			
			int i2 = 0;

			camT = GameObject.Find("Main Camera").GetComponent<Camera>().transform;
			foreach(Transform child in GameObject.Find("charSelectObjs").transform)
			{
				// On the second frame, each model is dimmed when its skin is locked. Child i2
				// matches skin i2 + 1, the same mapping OnGUI uses.
				if(stateFrame == 2)
				{
					Player pl = child.GetComponent<Player>();
					pl.setDim(!unlockedChars[i2 + 1]);
				}
				// Only the centered model animates; this needs scrollX to equal its index exactly,
				// so it happens only after snapping.
				if (scrollX ==  i2)
				{
					if (!child.gameObject.GetComponent<Animation>().enabled) child.gameObject.GetComponent<Animation>().enabled = true;
				}
				else
                {
					child.gameObject.GetComponent<Animation>().enabled = false;
				}

				child.transform.localRotation = Quaternion.Euler(new Vector3(350, 0, 0));
				// Every model shifts left by scrollX * 2 units, which puts slot scrollX in front
				// of the camera.
				child.position = camT.position + camT.forward * 5 + (camT.right * i2 * 2 - camT.right * scrollX * 2 ) - camT.up;
				if (i2 == scrollX)
				{
					child.gameObject.transform.localScale = charSelectObjScales[i2] * 1.5f;
				}
				else
                {
					child.gameObject.transform.localScale = charSelectObjScales[i2] * 0.9f;
				}
				i2 ++;
			}
			
			//touch to see object's name
			if(Input.touches.Length > 0 || Input.GetMouseButtonDown(0))
			{
				Touch touch;
				Ray ray = new Ray();
				
				if(Input.GetMouseButtonDown(0))
				{
					ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				}
				else
				{
					touch = Input.touches[0];
					ray = Camera.main.ScreenPointToRay(touch.position);
				}
				RaycastHit[] hits = Physics.RaycastAll( ray );
				foreach(RaycastHit hit in hits)
				{
					print("touching object name=" + hit.transform.name);
				}
			}
			
			
			//check if any unlocked chars to be unlocked
			bool isAllChars = true;
			for(int i = 0; i < unlockedChars.Length; i++) {
				if(unlockedChars[i]) {
					isAllChars = false;
					break;
				}
			}
			if(isAllChars && isAllChars != uiSelect.transform.Find("arrow").gameObject.GetActive()) {
				uiSelect.transform.Find("arrow").gameObject.SetActive(isAllChars);
			}
		}
		
		
		//------------------------------
		// connecting lobby
		//------------------------------
		if(state == ST_LOBBY) {
			// Lobby setup: game status is cleared, Photon lobby joining starts, and weapon
			// defaults are applied for the chosen character.
			if(stateFrame == 1) {
				Common.hasGameStatus = false;
				opacityWhite = 1;
				targetOpacityWhite = 0;
				PhotonMenu.getInstance().StartLobby();
				
				myWeaponLV = 1;
				myWeaponType = 21 + (myCharID - 1) * 3;
				
				myPetID2 = 0;
				myPetID1 = 0;
				myHomingID = 0;
			}
			// While disconnected, a new connection attempt is made every 180 frames (3 seconds at
			// 60 fps) with game version "1.0".
			if(!PhotonNetwork.connected) {
				if(stateFrame % 180 == 0) { //every 3 sec reconnect
                    PhotonMenu.getInstance().connectFailed = false;
					PhotonNetwork.ConnectUsingSettings("1.0");
				}
			} 
			
		}

		//------------------------------
		// ready
		//------------------------------
		if(state == ST_READY) {
			// Ready setup: the menu scene and rooms are removed, and isFullUnlock restores lives
			// to defaultMaxLives. Boss HP maxima are reset. stageID comes from mapID thresholds:
			// maps 1 and 2 give 1, 3 to 5 give 2, 6 to 8 give 3, and 9 and up give 4. Map 9 plays
			// boss music, and map 11 gets skybox 1.
			if(stateFrame == 1) {
				isTouchB = false;
				DestroyObject(objBG);
                Common.audio.Stop();
                MapManager.GetInstance().removeRooms();
				selectedItemID = 0; //unselect
				if(isFullUnlock) {
					maxLives = defaultMaxLives;
				}
				maxBossHP = 0;
				maxMidBossHP = 0;
				currentRoomBound = null;
				opacityWhite = 1.5f;
				targetOpacityWhite = 0;
				stageID = 1;
				if(mapID >= 3)
					stageID = 2;
				if(mapID >= 6)
					stageID = 3;
				if(mapID >= 9)
					stageID = 4;
				if(mapID == 9)
					Common.PlayMusic("bossbgm");
				else
					Common.PlayMusic("bgm" + stageID);
				RenderSettings.skybox = null;
				if(mapID == 11) {
					RenderSettings.skybox = skyBoxList[1];
				}
				for(int i = 0; i < 2; i++) {
					touchID[i] = -1;
					joyX[i] = joyY[i] = joyStartX[i] = joyStartY[i] = 0;
				}
			}
			if(stateFrame == 10) {
				// Seeding the random generator with the shared mapRndID before spawning lets every
				// client build the same rooms.
				Common.setRndID(Common.mapRndID);  //force sync with all the players here
				MapManager.GetInstance().spawnRooms();
			}
			// Runs on frames 30, 60 and 90 (and up to 300 on map 1). Each run spawns the local
			// player with 360 frames of invulnerability and a spawnFrame 60 frames earlier, then
			// broadcasts the spawn.
			if(stateFrame % 30 == 0) {
				GameObj o = (GameObj)MapManager.GetInstance().spawnPlayer(Common.getMyPlayerID(), PhotonNetwork.playerName, mySkinID);
				o.invFrame = Common.FrameCount() + 360;
				o.spawnFrame -= 60; //spawn behind
				Common.GetInstance().sendSpawnPlayer(Common.getMyPlayerID(), PhotonNetwork.playerName);
			}	
			
			if(stateFrame == 31) {
				if(mapID == 1) {
					// The intro line plays only on map 1 with lives still full.
					if(getLivesCount() == getMaxLives()) {
						Common.PlayForcedSound("char" + getCharName(myCharID) + "intro");
					}
				}
			}
			
			myAmmo = 5;
			if(myLevel[myCharID] >= 4)
				myAmmo = 6;
			if(myLevel[myCharID] >= 9)
				myAmmo = 8;

            float time = 92;
            if (mapID == 1)
            {
                time = 300;
            }

			// The ready state lasts 92 frames, or 300 on map 1. It switches by assigning state
			// directly rather than setState, so stateFrame keeps counting up from that value into
			// ST_GAME.
			if(stateFrame > time) {
                state = ST_GAME;
			}
		}
		
		//------------------------------
		// choosestage
		//------------------------------
		if(state == ST_CHOOSESTAGE) {
			// Stage choice setup: the key count is reset and the selected map starts at the
			// highest unlocked map, clamped to 1 through 11.
			if(stateFrame == 1) {
				MapManager.GetInstance().removeRooms();
				print("unlockedStageID=" + unlockedStageID[saveRecordID, myCharID]);
				keyCount = 0;
				MapManager.GetInstance().removeRooms();
				showHearts = false;
                
				mapID = unlockedStageID[saveRecordID, 1];
				if(mapID < 1) {
					mapID = 1;
				} 
				if(mapID > 11) {
					mapID = 11;
				}
				
				targetOpacityWhite = 0;
			}

            if (debugSpawnRoom)
            {
                if (stateFrame > 180)
                {
                    mapID = UnityEngine.Random.Range(1, 11);

                    enterStage();
                }
            }
		}

        //------------------------------
        // story0
        //------------------------------
        if (state == ST_STORY0 + 1)
        {
            // Opening story: music stops, the narration sound plays and the first story scene's
            // animation starts with the game camera disabled. The lines appear at fixed frames,
            // and at 1620 the map starts through receiveChooseMap with a new random seed.
            if (stateFrame == 1)
            {
                Common.music.Stop();
                Common.PlayForcedSound("story1");
                DestroyObject(objBG);
                targetOpacityWhite = 0;
                objBG = (GameObject)Instantiate(story[0], new Vector3(0, 0, 0), Quaternion.identity);
                objBG.GetComponent<Animation>().Play("story1");
                MyCamera.getInstance().GetComponentInChildren<Camera>().enabled = false;
            }
            if (stateFrame == 90)
            {
                showRunningText("Alyssa> mmm...Duberry..", 50, 500);
            }
            if (stateFrame == 300)
            {
                showRunningText("Ghost> wwOOOoo... a girl has bad dreams...", 50, 500);
            }
            if (stateFrame == 480)
            {
                showRunningText("Alyssa> oh no! ...er... can I help?", 50, 500);
            }

            if (stateFrame == 696)
            {
                showRunningText("Ghost> the sorcerer known as the Prophet has\n        opened the void and chaos spills.", 30, 500);
            }
            if (stateFrame == 1080)
            {
                showRunningText("Ghost> a girl must go down on and confront him...\n       your companions are already there!", 30, 500);
            }
            if (stateFrame == 1560)
            {
                targetOpacityWhite = 1;
            }
            if (stateFrame == 1620)
            {
                targetOpacityWhite = 1;
                opacityWhite = 1;

                Common.GetInstance().receiveChooseMap(mapID, Common.RndReal(100));
            }
        }

        //------------------------------
        // story5
        //------------------------------
        if (state == ST_STORY0 + 5)
        {
            // Ending story: the fifth story scene plays with the game camera off, and dialogue
            // appears and is blanked at fixed frames.
            if (stateFrame == 1)
            {
                DestroyObject(objBG);
                targetOpacityWhite = 0;
                objBG = (GameObject)Instantiate(story[4], new Vector3(0, 0, 0), Quaternion.identity);
                objBG.GetComponent<Animation>().Play("endinganim");
                MyCamera.getInstance().GetComponentInChildren<Camera>().enabled = false;
            }
            if (stateFrame == 90)
            {
                showRunningText("The Prophet> OK you beat me! but the dark lord \nwill return and you will become one of us!", 50, 500);
            }
            if (stateFrame == 480)
            {
                showRunningText("", 50, 500);
            }
            if (stateFrame == 540)
            {
                showRunningText("Bishop> how is that possible? Duberry disposed of\n Blackmoors Talisman into another world", 50, 500);
            }
            if (stateFrame == 990)
            {
                showRunningText("The Prophet> Well I just found it in a bin one day,\nand it started telling me what to do...", 50, 500);
            }
            if (stateFrame == 1440)
            {
                showRunningText("", 30, 500);
            }
            if (stateFrame == 1500)
            {
                showRunningText("Alyssa> you lazy effing b*****d", 30, 500);
            }
            if (stateFrame == 1710)
            {
                showRunningText("", 30, 500);
            }
            if (stateFrame == 1740)
            {
                showRunningText("The Prophet> SILENCE! you better get ready for the \nnext game, because HE WILL RETURN! wwWOOOoo...", 30, 500);
            }
        }


		//------------------------------
		// game clear
		//------------------------------
		if(state == ST_STAGECLEAR) {
            // On the first stage-clear frame, the next map is unlocked in column 1 when it is
            // higher than the stored one. Clearing map 4 raises the unlock to 5, and clearing map
            // 11 raises it to 12, which shows the ending button. Progress is then saved.
            if (stateFrame == 1)
            {
                endTime = (int)(Time.time * 1000);

                if (unlockedStageID[saveRecordID, 1] < mapID + 1)
                {
                    unlockedStageID[saveRecordID, 1] = mapID + 1;
                }

                saveRecord();


                foreach (DictionaryEntry item in MapManager.GetInstance().objectMap)
                {
                    GameObj gp = (GameObj)MapManager.GetInstance().objectMap[item.Key];
                    // Enemies on team 2 that still have HP and have a die state are switched to
                    // it.
                    if (gp.teamID == 2 && gp.dieState > 0 && gp.hp > 0) //killed enemy
                    {
                        gp.setState(gp.dieState);
                    }
                }
            }
            // Boss rounds delay the victory line to frame 180; normal rounds play it on frame 1.
            if (bossList.Count > 0)
            {
                if (stateFrame == 180)
                {
                    Common.PlayForcedSound("char" + getCharName(myCharID) + "victory");
                }
            }
            else //normal round
            {
                if (stateFrame == 1)
                {
                    Common.PlayForcedSound("char" + getCharName(myCharID) + "victory");
                }
            }
		}
		
		//------------------------------
		// handle all state
		//------------------------------
		if(opacityWhite != targetOpacityWhite) {
			// The step is 0.02, so from 1.5 the mask reaches 0 after 75 frames. A target that is
			// not a multiple of 0.02 from the start would leave opacity stepping around it.
			if(opacityWhite < targetOpacityWhite)
				opacityWhite += 0.02f;
			if(opacityWhite > targetOpacityWhite)
				opacityWhite -= 0.02f;
		}
        
        //debug
        if (debugSpawnRoom)
        {
            if (stateFrame > 180)
            {
                GameUI.setState(GameUI.ST_CHOOSESTAGE); //start first game
            }
        }
    }

    /// <summary>
    /// Draws text with an outline. The text is drawn in lineColor at offsets on the edges of a
    /// square strength pixels out, with steps of 2, then once in the style's own color on top. With
    /// strength 4 that is 10 side labels, 8 top and bottom labels and the center label. Each label
    /// position is passed through ResizeGUI, and the style's text color is restored afterwards.
    /// </summary>
    public static void DrawOutline(Rect r, string t, int strength,GUIStyle style, Color lineColor)
	{
	    Color backup = style.normal.textColor;
	    style.normal.textColor = lineColor;
	    for (int i = -strength; i <= strength; i+=2)
	    {
	      GUI.Label(ResizeGUI(r.x-strength, r.y+i, r.width, r.height), t, style);
                GUI.Label(ResizeGUI(r.x+strength, r.y+i, r.width, r.height), t, style);
	    }
	    for (int i = -strength + 1; i <= strength - 1; i+=2)
	    {
	      GUI.Label(ResizeGUI(r.x+i, r.y-strength, r.width, r.height), t, style);
                GUI.Label(ResizeGUI(r.x+i, r.y+strength, r.width, r.height), t, style);
	    }
	    style.normal.textColor = backup;
	    GUI.Label(ResizeGUI(r.x, r.y, r.width, r.height), t, style);
	}
	
	public static void DrawOutline(Rect r, string t, int strength,GUIStyle style) {
		DrawOutline(r, t, strength, style, Color.black);
	}
	
	/// <summary>
	/// Returns the local player, or the last living player in PhotonMenu's list when the local
	/// player is dead. A dead local player is returned if nobody else is alive.
	/// </summary>
	public static Player getCamPlayer() {
        Player pl = Player.GetMyPlayer();
        if (pl && pl.hp <= 0)
        {
            for (int i = 0; i < PhotonMenu.getInstance().playerList.Count; i++)
            {
                PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
                string k = "p" + pp.ID;
                if (MapManager.GetInstance().objectMap.ContainsKey(k))
                {
                    GameObj gp = (GameObj)MapManager.GetInstance().objectMap[k];
                    if (gp.hp > 0)
                    {
                        pl = gp.GetComponent<Player>();
                    }
                }
            }
        }
        return pl;
	}

    /// <summary>
    /// Starts the selected map: fades to black, sets stageID from a per-map table and removes the
    /// menu background. In multiplayer it names the room's map and broadcasts the choice. In single
    /// player it applies the choice locally; both paths use a random seed up to 1000. ST_READY
    /// later recomputes stageID from its own thresholds.
    /// </summary>
    private void enterStage() {
        showHearts = false;
        opacityWhite = 1;
        targetOpacityWhite = 1;

        if (mapID == 1) { stageID = 1; }
        if (mapID == 2) { stageID = 2; }
        if (mapID == 3) { stageID = 2; }
        if (mapID == 4) { stageID = 1; }
        if (mapID == 5) { stageID = 2; }
        if (mapID == 6) { stageID = 3; }
        if (mapID == 7) { stageID = 3; }
        if (mapID == 8) { stageID = 2; }
        if (mapID == 9) { stageID = 3; }
        if (mapID == 10) { stageID = 4; }
        if (mapID == 11) { stageID = 4; }
        DestroyObject(objBG);
        if (isMulti)
        {
            PhotonMenu.getInstance().setMapName("map" + mapID);
            Common.GetInstance().sendChooseMap(mapID, Common.RndReal(1000));
        }
        else
        {
            Common.GetInstance().receiveChooseMap(mapID, Common.RndReal(1000));
        }
    }

    /// <summary>
    /// Draws the current state's screens, runs controller navigation and records every Lanrazo
    /// control in btnList. The order in which controls are drawn sets their controller index. Game
    /// over and shop return first, so nothing here draws over them.
    /// </summary>
    void OnGUI()
    {
        if (uiGameOver.GetActive())
        {
            return;
        }

        if (uiShop.GetActive())
        {
            return;
        }
        // The selection wraps using the previous pass's count, before the list is cleared. With 5
        // buttons, moving down from index 4 makes 5, which becomes 0 on the next pass; moving up
        // from 0 makes -1, which becomes 4.
        if (btnList.Count <= controllerSelectedIndex)
        {
            controllerSelectedIndex = 0;
        }
        if (controllerSelectedIndex < 0)
        {
            controllerSelectedIndex = btnList.Count - 1;
        }

        btnList.Clear();

        // With a controller, the lobby's own GUI is drawn from here, so its controls come first in
        // btnList.
        if (state == ST_LOBBY && isControllerControl)
        {
            PhotonMenu.getInstance().OnGUI();
        }

        // Controller input is read only during the Layout event, so one press is counted once per
        // frame instead of once per GUI event. Navigation pauses while an on-screen keyboard is
        // open.
        if (Event.current.type == EventType.Layout && Rewired.ReInput.isReady && isControllerControl && isKeyboardOpened == false)
        {
            if (controllerPlayer.GetButtonDown("UP"))
            {
                if (state != GameUI.ST_GAME && state != GameUI.ST_READY && state != GameUI.ST_STAGECLEAR)
                {
                    Common.PlayForcedSound("btnclick");
                }
                controllerSelectedIndex--;
            }
            if (controllerPlayer.GetButtonDown("DOWN"))
            {
                if (state != GameUI.ST_GAME && state != GameUI.ST_READY && state != GameUI.ST_STAGECLEAR)
                {
                    Common.PlayForcedSound("btnclick");
                }
                controllerSelectedIndex++;
            }
            if (controllerPlayer.GetButtonDown("LEFT"))
            {
                if (state != GameUI.ST_GAME && state != GameUI.ST_READY && state != GameUI.ST_STAGECLEAR)
                {
                    Common.PlayForcedSound("btnclick");
                }
                controllerSelectedIndex--;
            }
            if (controllerPlayer.GetButtonDown("RIGHT"))
            {
                if (state != GameUI.ST_GAME && state != GameUI.ST_READY && state != GameUI.ST_STAGECLEAR)
                {
                    Common.PlayForcedSound("btnclick");
                }
                controllerSelectedIndex++;
            }
            // The three PAUSE checks cover separate state sets, and none of the states they switch
            // to matches a later check, so one press does one thing. In game it toggles pause and
            // the HUD. On menus it closes the skills panel or returns to the title. On stage
            // choice it returns to character selection.
            if (controllerPlayer.GetButtonDown("PAUSE"))
            {
                if (state == ST_GAME || state == ST_READY || state == ST_STAGECLEAR || state == ST_GAMEOVER)
                {
                    Common.PlayForcedSound("btnclick");
                    isPaused = !isPaused;
                    if (!isPaused)
                    {
                        Time.timeScale = 1f;
                        gameUI.uiStateObj.SetActive(true);
                    }
                    else
                    {
                        Time.timeScale = 0f;
                        gameUI.uiStateObj.SetActive(false);
                    }
                }
            }
            if (controllerPlayer.GetButtonDown("PAUSE"))
            {
                if (state == GameUI.ST_LOBBY || state == GameUI.ST_SELECT || state == GameUI.ST_SETTINGS || state == GameUI.ST_HELP || state == GameUI.ST_BLACKBOOK || state == GameUI.ST_LOGIN || state == GameUI.ST_SIGNUP)
                { 
                    if (state == GameUI.ST_SELECT && showCharSkills)
                    {
                        showCharSkills = !showCharSkills;
                    }
                    else
                    {
                        GameUI.setState(GameUI.ST_TITLE);
                    }
                }
            }
            if (controllerPlayer.GetButtonDown("PAUSE"))
            {
                if (state == GameUI.ST_CHOOSESTAGE)
                {
                    GameUI.setState(GameUI.ST_SELECT);
                }
            }
        }

        Texture myTexture;
		
		if (state == ST_TITLE)
        {
			myTexture = (Texture)Resources.Load("dungeontimetitle", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(300, 120, 580, 310), myTexture);

            // The rating prompt is modal: it returns before any other title button is drawn. OK
            // marks the game as rated, saves, and opens the store's rating page.
            if (showRatePrompt)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                myTexture = (Texture)Resources.Load("uimessagebox", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(340, 230, 480, 240), myTexture);

                DrawOutline(GameUI.ResizeGUI(420, 280, 400, 40), "Perhaps Sir would give \nus a fair rating", 4, mediumStyle);
                myTexture = (Texture)Resources.Load("btncancel", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(375, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    showRatePrompt = false;
                }

                myTexture = (Texture)Resources.Load("btnok", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(630, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    showRatePrompt = false;
                    hasRated = true;
                    saveRecord();
                    Application.OpenURL("https://itunes.apple.com/us/app/dungeon-time/idYOUR_APP_ID");
                }
                return;
            }

            myTexture = (Texture)Resources.Load("btnsettings", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(40, 40, 85, 85), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                GameUI.setState(GameUI.ST_SETTINGS);
            }
            myTexture = (Texture)Resources.Load("btnhelp", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(140, 40, 85, 85), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                GameUI.setState(GameUI.ST_HELP);
            }
            myTexture = (Texture)Resources.Load("btnblackbook", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(240, 40, 85, 85), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                GameUI.setState(GameUI.ST_BLACKBOOK);
            }
            myTexture = (Texture)Resources.Load(isLogin ? "btnlogout" : "btnlogin", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(1005, 40, 156, 77), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                // Logging out deletes the stored token and saves isLogin as false.
                if (!isLogin)
                {
                    setState(ST_LOGIN);
                }
                else
                {
                    PlayerPrefs.DeleteKey("serverToken");
                    serverToken = string.Empty;
                    isLogin = false;
                    saveRecord();
                }
            }
            myTexture = (Texture)Resources.Load("btnstart", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(450, 430, 300, 135), myTexture, string.Empty))
            {
                // Every tenth press while unrated shows the prompt and returns without starting.
                // The incremented count reaches PlayerPrefs on the next saveRecord.
                playCount = playCount + 1;
                if (playCount % 10 == 0 && hasRated == false)
                {
                    Common.PlayForcedSound("btnclick");
                    showRatePrompt = true;
                    return;
                }
                Common.PlayForcedSound("btnstart");

                isMulti = false;
                GameUI.setState(GameUI.ST_SELECT);
            }
        }

		if (state == ST_LOGIN)
        {
			// Cameras are switched off on every pass while the login form is shown.
			for (int i = 0; i < MyCamera.getInstance().cameraList.Length; i++) 
			{
				MyCamera.getInstance().cameraList[i].GetComponent<Camera>().enabled = false;
			}

			GUI.color = alpha50;
			myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
			GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
			GUI.color = new Color(1, 1, 1, 1);

			myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
			if(LanrazoButton (GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty)) {
				Common.PlayForcedSound("btnclick");
				setState(ST_TITLE);
            }
            // The wait overlay and the message box both return early, so the form fields are
            // hidden while either is up.
            if (showLoading)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                DrawOutline(GameUI.ResizeGUI(500, 300, 400, 40), "Please wait", 4, GameUI.mediumStyle);
                return;
            }
            if (msgBoxState != string.Empty)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                myTexture = (Texture)Resources.Load("uimessagebox", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(340, 230, 480, 240), myTexture);

                DrawOutline(GameUI.ResizeGUI(420, 280, 400, 40), msgBoxStr, 4, GameUI.mediumStyle);
                myTexture = (Texture)Resources.Load("btnok", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(500, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    msgBoxState = string.Empty;
                }
                return;
            }

            myTexture = (Texture)Resources.Load("btnloginsignup", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(160, 250, 387, 76), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                setState(ST_SIGNUP);
            }
            myTexture = (Texture)Resources.Load("btntextfield", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(600, 210, 420, 50), myTexture);

            LanrazoSetNextControlName("userName");
            GameUI.userName = LanrazoTextField(GameUI.ResizeGUI(610, 225, 400, 30), GameUI.userName, GameUI.mediumStyle);
            // The placeholder is drawn only while the field is empty and unfocused.
            if (GUI.GetNameOfFocusedControl() != "userName" && GameUI.userName.Length == 0)
            {
                GUI.Label(GameUI.ResizeGUI(610, 225, 400, 30), "USERNAME", GameUI.mediumStyle);
            }
            
            myTexture = (Texture)Resources.Load("btntextfield", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(600, 275, 420, 50), myTexture);

            LanrazoSetNextControlName("password");
            GameUI.password = LanrazoPasswordField(GameUI.ResizeGUI(610, 290, 400, 30), GameUI.password, "*"[0], GameUI.mediumStyle);
            if (GUI.GetNameOfFocusedControl() != "password" && GameUI.password.Length == 0)
            {
                GUI.Label(GameUI.ResizeGUI(610, 290, 400, 30), "PASSWORD", GameUI.mediumStyle);
            }

            myTexture = (Texture)Resources.Load("btnlogin", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(860, 350, 156, 77), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");

                // The password is sent as the lowercase hex MD5 of its Encoding.Default bytes, 32
                // characters long, not as typed.
                MD5 md5Hash = MD5.Create();
                byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(password));
                StringBuilder sBuilder = new StringBuilder();
                int i;
                for (i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                string md5Pass = sBuilder.ToString();

                print("login " + userName);
                StartCoroutine(login(GameUI.userName, md5Pass));
            }
        }

        // Signup form: same layout rules as login, plus an overwrite question box. It sends
        // newEmail as currently stored, since no email field is drawn.
        if (state == ST_SIGNUP)
        {
            for (int i = 0; i < MyCamera.getInstance().cameraList.Length; i++)
            {
                MyCamera.getInstance().cameraList[i].GetComponent<Camera>().enabled = false;
            }

            GUI.color = alpha50;
            myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
            GUI.color = new Color(1, 1, 1, 1);

            myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                setState(ST_LOGIN);
            }
            if (showLoading)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                DrawOutline(GameUI.ResizeGUI(500, 300, 400, 40), "Please wait", 4, GameUI.mediumStyle);
                return;
            }
            if (msgBoxState != string.Empty)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                myTexture = (Texture)Resources.Load("uimessagebox", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(340, 230, 480, 240), myTexture);

                DrawOutline(GameUI.ResizeGUI(380, 280, 400, 40), msgBoxStr, 4, GameUI.mediumStyle);
                myTexture = (Texture)Resources.Load("btnok", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(500, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    msgBoxState = string.Empty;
                }
                return;
            }

            if (overwriteMsgBoxState != string.Empty)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                myTexture = (Texture)Resources.Load("uimessagebox", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(340, 230, 480, 240), myTexture);

                DrawOutline(GameUI.ResizeGUI(380, 280, 400, 40), "DO YOU WANT TO OVERWRITE LOCAL DATA?", 4, GameUI.mediumStyle);
                myTexture = (Texture)Resources.Load("btncancel", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(375, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    overwriteMsgBoxState = string.Empty;
                }

                myTexture = (Texture)Resources.Load("btnok", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(630, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    overwriteMsgBoxState = string.Empty;
                }
                return;
            }

            myTexture = (Texture)Resources.Load("btntextfield", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(390, 165, 420, 50), myTexture);
            LanrazoSetNextControlName("newUserName");
            GameUI.newUserName = LanrazoTextField(GameUI.ResizeGUI(400, 180, 400, 30), GameUI.newUserName, GameUI.mediumStyle);
            if (GUI.GetNameOfFocusedControl() != "newUserName" && GameUI.newUserName.Length == 0)
            {
                GUI.Label(GameUI.ResizeGUI(400, 180, 400, 30), "USERNAME", GameUI.mediumStyle);
            }

            myTexture = (Texture)Resources.Load("btntextfield", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(390, 230, 420, 50), myTexture);

            LanrazoSetNextControlName("newPassword");
            GameUI.newPassword = LanrazoPasswordField(GameUI.ResizeGUI(400, 245, 400, 30), GameUI.newPassword, "*"[0], GameUI.mediumStyle);
            if (GUI.GetNameOfFocusedControl() != "newPassword" && GameUI.newPassword.Length == 0)
            {
                GUI.Label(GameUI.ResizeGUI(400, 245, 400, 30), "PASSWORD", GameUI.mediumStyle);
            }

            myTexture = (Texture)Resources.Load("btnsignup", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(520, 350, 156, 77), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                // Same hashing as on the login screen, applied to newPassword.
                MD5 md5Hash = MD5.Create();
                byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(newPassword));
                StringBuilder sBuilder = new StringBuilder();
                int i;
                for (i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                string md5Pass = sBuilder.ToString();

                print("signup " + newUserName + " " + newEmail);
                StartCoroutine(signup(newUserName, newEmail, md5Pass));
            }
        }

        if (state == ST_SETTINGS)
        {
            myTexture = (Texture)Resources.Load("settingsbg", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);

            myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
            // Leaving settings saves the record, which keeps sound, music and quality choices.
            if (LanrazoButton(GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                showUpgrade = false;
                saveRecord();
                print("saveSettings " + hasSound);
                setState(ST_TITLE);
            }
            if (showLoading)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                DrawOutline(GameUI.ResizeGUI(500, 300, 400, 40), "Please wait", 4, mediumStyle);
                return;
            }
            // The success box clears showLoading itself on every pass while it is shown.
            if (showRestoreSuccess)
            {
                showLoading = false;
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                myTexture = (Texture)Resources.Load("uimessagebox", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(340, 230, 480, 240), myTexture);

                DrawOutline(GameUI.ResizeGUI(450, 280, 400, 40), "Purchase restored", 4, mediumStyle);
                myTexture = (Texture)Resources.Load("btnok", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(500, 380, 160, 70), myTexture, string.Empty))
                {
                    showRestoreSuccess = false;
                }
                return;
            }

            myTexture = (Texture)Resources.Load("btnrestore", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(320, 90, 328, 75), myTexture, string.Empty))
            {
                Debug.Log("btnrestore");
                // Marks a restore in progress and shows the wait overlay, then asks the purchaser
                // to restore.
                GameUI.isRestorePurchase = true;
                showLoading = true;
                Purchaser.getInstance().RestorePurchases();
            }
            myTexture = (Texture)Resources.Load("btnmoregames", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(100, 560, 150, 160), myTexture, string.Empty))
            {
                moreGames();
            }
            myTexture = (Texture)Resources.Load("btncomposer", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(930, 500, 190, 220), myTexture, string.Empty))
            {
                Application.OpenURL("http://www.composer.example");

            }

            myTexture = (Texture)Resources.Load("btnsfx", typeof(Texture));
            // The btnsfx button toggles hasMusic and stops or restarts menu music. The btnmusic
            // button below toggles hasSound. Each is drawn at 30% alpha while off.
            GUI.color = hasMusic ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, .3f);
            if (LanrazoButton(GameUI.ResizeGUI(660, 280, 120, 120), myTexture, string.Empty))
            {
                hasMusic = !hasMusic;

                if (hasMusic == false)
                {
                    Common.music.Stop();
                }
                else
                {
                    Common.PlayMusic("bgm0");
                }
            }

            myTexture = (Texture)Resources.Load("btnmusic", typeof(Texture));
            GUI.color = hasSound ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, .3f);
            if (LanrazoButton(GameUI.ResizeGUI(820, 280, 120, 120), myTexture, string.Empty))
            {
                hasSound = !hasSound;
            }
            GUI.color = new Color(1, 1, 1, 1);

            myTexture = (Texture)Resources.Load("btngraphics", typeof(Texture));
            // The indicator sits at qualityLevel * 145 + 230. The three invisible buttons start at
            // x 200, 345 and 490. A new level is applied to QualitySettings at once, but the
            // camera choice changes only on the next setState.
            GUI.DrawTexture(GameUI.ResizeGUI(qualityLevel * 145 + 230, 300, 82, 82), myTexture);
            for (int i = 0; i <= 2; i++)
            {
                if (LanrazoButton(GameUI.ResizeGUI(i * 145 + 200, 210, 145, 150), string.Empty, GUIStyle.none))
                {
                    Common.PlayForcedSound("btnclick");
                    qualityLevel = i;
                    QualitySettings.SetQualityLevel(6 + qualityLevel, true);
                    RenderSettings.skybox = null;
                    
                }
            }
        }

        if (state == ST_BLACKBOOK)
        {
            myTexture = (Texture)Resources.Load("blackbookbg", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
            myTexture = (Texture)Resources.Load("blackbookenemies", typeof(Texture));

            // Touch drag moves by raw pixel deltas, and the last delta becomes the inertia.
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                if (t.phase == TouchPhase.Moved)
                {
                    scrollX -= t.deltaPosition.x;
                    scrollVelX = -t.deltaPosition.x;
                }
            }

            if (Input.touchCount <= 0)
            {
                scrollX += scrollVelX;
            }
            scrollVelX *= 0.94f;

            if (Rewired.ReInput.isReady && isControllerControl)
            {
                float axisH = controllerPlayer.GetAxis("Horizontal");
                scrollX += axisH * 30;
            }
            else if (isMouseControl)
            {
                // The mouse maps its x position onto the strip's full range. At x 600 the strip
                // scrolls to 600 / 1200 * 2786 = 1393.
                scrollX = Input.mousePosition.x / 1200f * 2786;
            }
            if (scrollX < 0)
            {
                scrollX = 0;
            }
            // 2786 is the 3886-wide strip less the 1100 design pixels visible from its left offset
            // of 50.
            if (scrollX > 2786)
            {
                scrollX = 2786;
            }
            GUI.DrawTexture(GameUI.ResizeGUI(50 - scrollX, 120, 3886, 510), myTexture);

            myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                setState(ST_TITLE);
            }
        }
        //ST_HELP
        if (state == ST_HELP)
        {
            myTexture = (Texture)Resources.Load("uihelpios", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);

            myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                setState(ST_TITLE);
            }
        }

        // The selection panel and the drawing panel are shown only in their own states; each is
        // toggled only when its visibility has to change.
        if (state == ST_SELECT)
        {
            if (!uiSelect.GetActive())
            {
                uiSelect.SetActive(true);
            }
        }
        else if (uiSelect.GetActive())
        {
            uiSelect.SetActive(false);
        }
        if (state == ST_DRAW)
        {
            if (stateFrame == 1)
            {
                DestroyObject(objBG);
            }
            if (uiStateObj.GetActive())
            {
                uiStateObj.SetActive(false);
            }
            if (!uiDraw.GetActive())
            {
                uiDraw.SetActive(true);  
            }
        }
        else if (uiDraw.GetActive())
        {
            uiDraw.SetActive(false);
        }

		if(state == ST_SELECT) {
			// Sets the level cap that addXP uses on every selection pass.
			maxLevel = (isFullUnlock == true)? 11: 6;

            // The upgrade overlay covers the whole screen and returns, hiding the carousel
            // controls.
            if (showUpgrade)
            {
                myTexture = (Texture)Resources.Load("uiupgrade", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);

                myTexture = (Texture)Resources.Load("btnupgrade", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(335, 280, 293, 127), myTexture, string.Empty))
                {
                    isUpgradeBtn = true;
                    showLoading = true;
					GameUI.isPurchase = true;
					Common.PlayForcedSound("btnclick");
                }
                myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    showUpgrade = false;
                }
                if (showLoading)
                {
                    GUI.color = alpha50;
                    myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                    GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                    GUI.color = new Color(1, 1, 1, 1);

                    DrawOutline(GameUI.ResizeGUI(500, 300, 400, 40), "Please wait", 4, mediumStyle);
                    return;
                }
                return;
            }

            myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                GameUI.setState(GameUI.ST_TITLE);
            }

            myTexture = (Texture)Resources.Load("uicharselecttitle", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(400, 50, 426, 77), myTexture);


            if (showCharSkills)
            {
                // The four skill cards are drawn in character order 3, 1, 2, 4. Tapping any card
                // closes the panel.
                for (int i = 0; i < 4; i++)
                {
                    int c = i + 1;
                    if (i == 0)
                    {
                        c = 3;
                    }
                    if (i == 1)
                    {
                        c = 1;
                    }
                    if (i == 2)
                    {
                        c = 2;
                    }
                    if (i == 3)
                    {
                        c = 4;
                    }
                    myTexture = (Texture)Resources.Load("uicharselect" + getCharName(c) + "skills", typeof(Texture));
                    if (LanrazoButton(GameUI.ResizeGUI(i * 210 + 186, 209, 216, 487), myTexture, string.Empty))
                    {
                        Common.PlayForcedSound("btnclick");
                        showCharSkills = false;
                    }
                }
                return;
            }

            // The rounded scroll slot picks the character and skin. Slots 0 to 3 give characters 1
            // to 4 with the same skin. Slots 4 to 7 reuse characters 1 to 4 with skins 5 to 8. For
            // example, scrollX 5.4 rounds to 5, giving character 2 and skin 6.
            myCharID = ((int)Mathf.Round(scrollX) % 4) + 1;
            if ((int)Mathf.Round(scrollX) < 4)
            {
                mySkinID = myCharID;
            }
            else
            {
                mySkinID = myCharID + 4;
            }

            myStyle.normal.textColor = Color.white;

            // Unlocked skins show the play panel; locked skins show the purchase panel.
            if (unlockedChars[mySkinID])
            {
                if (uiSelectIAP.GetActive())
                {
                    uiSelectIAP.SetActive(false);
                }

                if (!uiSelectPlay.GetActive())
                {
                    uiSelectPlay.SetActive(true);
                }
            }
            else
            {
                if (!uiSelectIAP.GetActive())
                {
                    uiSelectIAP.SetActive(true);
                }

                if (uiSelectPlay.GetActive())
                {
                    uiSelectPlay.SetActive(false);
                }
            }

            Text txt = uiSelectPrice.GetComponent<Text>();

            if (Purchaser.m_StoreController != null)
            {
                // The price label reads the non-consumable product listed for this skin index.
                txt.text = Purchaser.m_StoreController.products.WithID(Purchaser.kProductIDNonConsumableChars[mySkinID]).metadata.localizedPriceString;
            }
            myTexture = (Texture)Resources.Load("btnhelp", typeof(Texture));
            if (LanrazoButton(GameUI.ResizeGUI(1084, 40, 75, 75), myTexture, string.Empty))
            {
                Common.PlayForcedSound("btnclick");
                showCharSkills = !showCharSkills;
            }
        }

        // Lobby screen: a connecting message is shown while disconnected, a modal message box
        // takes over when msgBoxState is set, and the back button disconnects and returns to the
        // title.
        if (state == ST_LOBBY) {
			if(!PhotonNetwork.connected) {
				DrawOutline(GameUI.ResizeGUI(400, 350, 400, 40), "CONNECTING LOBBY...", 4, GameUI.mediumStyle);
			}
			
            if (msgBoxState != string.Empty)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = new Color(1, 1, 1, 1);

                myTexture = (Texture)Resources.Load("uimessagebox", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(340, 230, 480, 240), myTexture);

                DrawOutline(GameUI.ResizeGUI(380, 280, 400, 40), msgBoxStr, 4, GameUI.mediumStyle);
                myTexture = (Texture)Resources.Load("btnok", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(500, 380, 160, 70), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    msgBoxState = string.Empty;
                }
                return;
            }
			myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
			if(LanrazoButton (GameUI.ResizeGUI(45, 45, 70, 70), myTexture, string.Empty)) {
				Common.PlayForcedSound("btnclick");
				PhotonMenu.getInstance().Disconnect();
				setState(ST_TITLE);
			}
		}
		
		if (state == ST_CHOOSESTAGE)
        {
			// Only the host may start: always in single player, otherwise only seat 0.
			bool isHost = !isMulti || PhotonMenu.getInstance().mySeatID() == 0;
            myTexture = (Texture)Resources.Load("mapbg", typeof(Texture));
            GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);

            // Hearts panel shown before a stage. Both skip and watch enter the stage right away,
            // and watch also starts a rewarded ad. The permanent upgrade button raises showLoading
            // and isPurchase.
            if (showHearts)
            {
                GUI.color = alpha50;
                myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                GUI.color = alpha100;

                //msg box 650 * 400px
                myTexture = (Texture)Resources.Load("uiheartpanel", typeof(Texture));
                GUI.DrawTexture(GameUI.ResizeGUI(140, 100, 650, 400), myTexture);

                myTexture = (Texture)Resources.Load("btnskipvid", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(200, 250, 215, 95), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    this.enterStage();
                }

                myTexture = (Texture)Resources.Load("btnwatchvid", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(500, 240, 235, 115), myTexture, string.Empty))
                {
                        showAds();
                    Common.PlayForcedSound("btnclick");
                    this.enterStage();
                }

                myTexture = (Texture)Resources.Load("btnpermanentupgrade", typeof(Texture));
                if (LanrazoButton(GameUI.ResizeGUI(240, 390, 450, 65), myTexture, string.Empty))
                {
                    Common.PlayForcedSound("btnclick");
                    showLoading = true;
                    isPurchase = true;
                }
                if (showLoading)
                {
                    GUI.color = alpha50;
                    myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
                    GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
                    GUI.color = new Color(1, 1, 1, 1);

                    DrawOutline(GameUI.ResizeGUI(500, 300, 400, 40), "Please wait", 4, mediumStyle);
                    return;
                }

                myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
                if(LanrazoButton(GameUI.ResizeGUI(40, 40, 70, 70), myTexture, string.Empty))
                {
						Common.PlayForcedSound("btnclick");
						showHearts = false;
				}
				return;
			}

			myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
			if(LanrazoButton(GameUI.ResizeGUI(40, 40, 70, 70), myTexture, string.Empty)) {
				Common.PlayForcedSound("btnclick");
				PhotonMenu.getInstance().Disconnect();
				setState(ST_SELECT);
			}

			if(mapID < 1)
				mapID = 1;
			
			// Eleven map buttons at fixed design positions.
			for(int i = 1; i <= 11; i ++) {
				Vector2 btnPos = new Vector2(145, 95);
				if(i == 2) btnPos = new Vector2(353, 110);
				if(i == 3) btnPos = new Vector2(545, 100);
				if(i == 4) btnPos = new Vector2(720, 105);
				if(i == 5) btnPos = new Vector2(895, 130);
				if(i == 6) btnPos = new Vector2(940, 300);
				if(i == 7) btnPos = new Vector2(780, 340);
				if(i == 8) btnPos = new Vector2(600, 360);
				if(i == 9) btnPos = new Vector2(425, 310);
				if(i == 10) btnPos = new Vector2(255, 330);
				if(i == 11) btnPos = new Vector2(115, 420);
				
				
				// The selected map bobs up and down by 5 design pixels, with a period of about 38
				// frames (2 * pi * 6).
				if(mapID == i) { //move sin
					btnPos.y += Mathf.Sin(GameUI.stateFrame / 6f) * 5;
				}
				if(unlockedStageID[saveRecordID, 1] >= i)
					myTexture = (Texture)Resources.Load("mapbtn" + i, typeof(Texture));
				else
					myTexture = (Texture)Resources.Load("mapbtn" + i + "locked", typeof(Texture));
					
				// Locked maps still draw and take a controller slot, but a press is ignored unless
				// the map is unlocked.
				if(LanrazoButton (GameUI.ResizeGUI(btnPos.x, btnPos.y, 131, 131), myTexture, string.Empty) 
					&& i <= unlockedStageID[saveRecordID, 1]) {
					Common.PlayForcedSound("btnclick");
					mapID = i;
				}
			}
			
			// The ending story button appears once column 1 has been unlocked up to 12, after map
			// 11 is cleared.
			if(unlockedStageID[saveRecordID, 1] >= 12) { //story button
				myTexture = (Texture)Resources.Load("btnend", typeof(Texture));
				if(LanrazoButton (GameUI.ResizeGUI(5, 340, 105, 105), myTexture, string.Empty)) {
					Common.PlayForcedSound("btnclick");
					setState(ST_STORY0 + 5);
				}
			}
			mediumStyle.normal.textColor = Color.white;
			myStyle.normal.textColor = brown;
			myTexture = (Texture)Resources.Load("map" + getCharName(myCharID), typeof(Texture));
			GUI.DrawTexture(GameUI.ResizeGUI(20, 500, 204, 246), myTexture);
			DrawOutline(GameUI.ResizeGUI(280, 525, 360, 40), getMapName(mapID), 4, GameUI.mediumStyle);
			GUI.Label(GameUI.ResizeGUI(255, 595, 500, 130), getMapDescription(mapID), GameUI.myStyle);
			
			myTexture = (Texture)Resources.Load("btnstart", typeof(Texture));
			if(LanrazoButton (GameUI.ResizeGUI(812, 575, 371, 167), myTexture, string.Empty)) {
				// Starting needs host rights. Without isFullUnlock, and after at least 3 title
				// starts, the hearts panel comes first.
				if(isHost) {
					Common.PlayForcedSound("btnstart");
					
					if(!isFullUnlock && GameUI.playCount >= 3)
						showHearts = true;
					else
						enterStage();
				}
			}
		}
		

		
		// The skip button on story screens covers states 10 to 15. Skipping the ending returns to
		// stage choice; any other story starts the chosen map at once.
		if(state >= ST_STORY0 && state <= ST_STORY0 + 5) { //ST_STORY0 ...
			myTexture = (Texture)Resources.Load("btnskip", typeof(Texture));
			if(LanrazoButton (GameUI.ResizeGUI(750, 480, 200, 110), myTexture, string.Empty)) {
                targetOpacityWhite = 1;
                opacityWhite = 1;
                if (state == ST_STORY0 + 5)
                {
					Common.PlayForcedSound("btnclick");
                    DestroyObject(objBG);
					setState(ST_CHOOSESTAGE);
					targetOpacityWhite = 0;
				}
				else
                {
                    Common.PlayForcedSound("btnstart");
                    Common.GetInstance().receiveChooseMap(mapID, Common.RndReal(100));
                }
			}
			// Typewriter reveal: q counts one character per 4 frames since showRunningText and
			// stops at the string length. After 40 frames, 10 characters show.
			if(runningTextFrame > 0) {
                int p = Common.FrameCount() - GameUI.runningTextFrame;
                GameUI.mediumStyle.normal.textColor = Color.white;
                int q = p / 4;
                if (q > runningTextStr.Length)
                {
                    q = runningTextStr.Length;
                }
                string txt = runningTextStr.Substring(0, q);
                DrawOutline(ResizeGUI(runningTextX, runningTextY, 1000, 100), txt, 2, GameUI.mediumStyle);
			}
		}
		
		// Connection lost screen: it starts fading at frame 240 and returns to the title at 300.
		// These frames come from Update's counter.
		if(state == ST_DISCONNECT) {
			DrawOutline(ResizeGUI(300, 250, 400, 20), "CONNECTION LOST", 3, GameUI.bigStyle);
			if(GameUI.stateFrame > 240) {
				targetOpacityWhite = 1;
			}
			if(GameUI.stateFrame > 300) {
				setState(ST_TITLE);
			}
		}
		
		// In-game overlays. The camera player is reset to the local player on each pass.
		if(state == ST_READY || state == ST_GAME || state == ST_GAMEOVER || state == ST_STAGECLEAR) {
			
			Player.camPlayer = Player.GetMyPlayer();
			float ratio = 0.9f;
			if(stageID == 2) ratio = 0.8f;
			if(stageID == 3) ratio = 0.6f;
			// Pause screen: character portrait, XP bar, level, the selected skill's description
			// and a 2-by-5 skill grid, plus quit and back buttons.
			if(isPaused) {
				GUI.color = new Color(1, 1, 1, 1);
				myTexture = (Texture)Resources.Load("uipausebg", typeof(Texture));
				GUI.DrawTexture(GameUI.ResizeGUI(0, 0, 1200, 750), myTexture);
				
				myTexture = (Texture)Resources.Load("uipause" + getCharName(myCharID), typeof(Texture));
				GUI.DrawTexture(GameUI.ResizeGUI(270, 120, 187, 167), myTexture);
				myTexture = (Texture)Resources.Load("uixpbar0", typeof(Texture));
				GUI.DrawTexture(GameUI.ResizeGUI(490, 235, 228, 33), myTexture);
				myTexture = (Texture)Resources.Load("uixpbar1", typeof(Texture));
				// The fill width is 228 * XP / threshold. For example, 400 of 800 XP fills 114
				// design pixels.
				GUI.DrawTexture(GameUI.ResizeGUI(490, 235, 228 * myXP[myCharID] / GameUI.getMaxXP(myLevel[myCharID]), 33), myTexture);
				GameUI.mediumStyle.normal.textColor = Color.white;
				if(myLevel[myCharID] >= maxLevel)
					DrawOutline(GameUI.ResizeGUI(500, 232, 100, 30), "Lv.Max", 2, GameUI.mediumStyle);
				else
					DrawOutline(GameUI.ResizeGUI(500, 232, 100, 30), "Lv." + myLevel[myCharID], 2, GameUI.mediumStyle);
				
				GameUI.myStyle.normal.textColor = Color.white;
				GameUI.myStyle.alignment = TextAnchor.MiddleCenter;
				if(myCharID == 1) {
					if(selectedItemID == 1) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [B] to throw a bomb", 2, GameUI.myStyle);
					}
					if(selectedItemID == 2) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [Magic] to cast a force shield that \nrepels enemies and keeps allies safe", 2, GameUI.myStyle);
					}
					if(selectedItemID == 3) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +1 mana (Total 5)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 4) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased sword throwing range", 2, GameUI.myStyle);
					}
					if(selectedItemID == 5) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased sword throwing rate", 2, GameUI.myStyle);
					}
					if(selectedItemID == 6) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Bigger blast radius and damage", 2, GameUI.myStyle);
					}
					if(selectedItemID == 7) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased protective radius and duration", 2, GameUI.myStyle);
					}
					if(selectedItemID == 8) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +2 mana (Total 7)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 9) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased walk speed", 2, GameUI.myStyle);
					}
					if(selectedItemID == 10) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased HP. Good for an extra hit", 2, GameUI.myStyle);
					}
				}
				
				if(myCharID == 2) {
					if(selectedItemID == 1) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [B] to deploy a turret", 2, GameUI.myStyle);
					}
					if(selectedItemID == 2) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [Magic] to launch a volley of homing missiles", 2, GameUI.myStyle);
					}
					if(selectedItemID == 3) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +1 mana (Total 5)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 4) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased gunfire range", 2, GameUI.myStyle);
					}
					if(selectedItemID == 5) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased gunfire rate", 2, GameUI.myStyle);
					}
					if(selectedItemID == 6) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased turret damage and duration", 2, GameUI.myStyle);
					}
					if(selectedItemID == 7) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Launch two volleys of homing missiles",2, GameUI.myStyle);
					}
					if(selectedItemID == 8) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +2 mana (Total 7)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 9) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased walk speed", 2, GameUI.myStyle);
					}
					if(selectedItemID == 10) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased HP. Good for an extra hit", 2, GameUI.myStyle);
					}
				}
				
				if(myCharID == 3) {
					if(selectedItemID == 1) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [B] to cast a vortex that slows and weakens enemies", 2, GameUI.myStyle);
					}
					if(selectedItemID == 2) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [Magic] to set fire to the rain", 2, GameUI.myStyle);
					}
					if(selectedItemID == 3) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +1 mana (Total 5)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 4) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased arrow range", 2, GameUI.myStyle);
					}
					if(selectedItemID == 5) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased arrow fire rate",2, GameUI.myStyle);
					}
					if(selectedItemID == 6) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased vortex size and duration", 2, GameUI.myStyle);
					}
					if(selectedItemID == 7) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased rain damage and duration", 2, GameUI.myStyle);
					}
					if(selectedItemID == 8) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +2 mana (Total 7)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 9) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased walk speed", 2, GameUI.myStyle);
					}
					if(selectedItemID == 10) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased HP.  Good for an extra hit", 2, GameUI.myStyle);
					}
				}
				
				if(myCharID == 4) {
					if(selectedItemID == 1) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press [B] to cast a force wall, damaging and blocking enemies", 2, GameUI.myStyle);
					}
					if(selectedItemID == 2) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Press (Magic) to heal an area. Stay inside to keep healing", 2, GameUI.myStyle);
					}
					if(selectedItemID == 3) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +1 mana (Total 5)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 4) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased axe throwing range", 2, GameUI.myStyle);
					}
					if(selectedItemID == 5) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased axe throwing rate", 2, GameUI.myStyle);
					}
					if(selectedItemID == 6) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased force wall length and duration.", 2, GameUI.myStyle);
					}
					if(selectedItemID == 7) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased heal radius and duration.", 2, GameUI.myStyle);
					}
					if(selectedItemID == 8) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Permanent +2 mana (Total 7)", 2, GameUI.myStyle);
					}
					if(selectedItemID == 9) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased walk speed", 2, GameUI.myStyle);
					}
					if(selectedItemID == 10) {
						DrawOutline(ResizeGUI(350, 275, 500, 60), "Increased HP.  Good for an extra hit.", 2, GameUI.myStyle);
					}
				}
				
				// Skill i sits at column i % 5 and row i / 5, so i = 7 lands at (540, 500) in
				// design space. It is drawn at 30% alpha until the level reaches i + 2.
				for(int i = 0; i < 10; i ++) {
					myTexture = (Texture)Resources.Load("skill" + getCharName(myCharID) + (i + 1), typeof(Texture));
					GUI.color = (myLevel[myCharID] < i + 2) ? alpha30 : new Color(1, 1, 1, 1);
					if(LanrazoButton(GameUI.ResizeGUI(280 + i % 5 * 130, 350 + i / 5 * 150, 115, 115), myTexture, string.Empty)) {
						Common.PlayForcedSound("btnclick");
						selectedItemID = i + 1;
					}
					GUI.color = new Color(1, 1, 1, 1);
					if(myLevel[myCharID] < i) {
						GameUI.myStyle.normal.textColor = darkYellow;
						DrawOutline(GameUI.ResizeGUI(280 + i % 5 * 130, 333 + i / 5 * 150, 115, 30), getSkillName(myCharID, i + 1), 2, GameUI.myStyle, brown);
					} else {
						GameUI.myStyle.normal.textColor = Color.yellow;
						DrawOutline(GameUI.ResizeGUI(280 + i % 5 * 130, 333 + i / 5 * 150, 115, 30), getSkillName(myCharID, i + 1), 2, GameUI.myStyle);
					}
				}
				GameUI.myStyle.alignment = TextAnchor.UpperLeft;
				
				// In single player time is stopped on every paused pass, and the return below
				// skips the in-game overlays underneath. Multiplayer keeps running and keeps
				// drawing.
				if(!isMulti)
					Time.timeScale = 0;
				
				myTexture = (Texture)Resources.Load("btnquit", typeof(Texture));
				// Quit disconnects from Photon, restores game time and returns to the title.
				if(LanrazoButton(ResizeGUI(780, 150, 135, 77), myTexture, string.Empty)) {
					Common.PlayForcedSound("btnclick");
					PhotonMenu.getInstance().Disconnect();
					Time.timeScale = 1;
                    GameUI.setState(ST_TITLE);
                }
				
				myTexture = (Texture)Resources.Load("btnback", typeof(Texture));
				if(LanrazoButton (GameUI.ResizeGUI(40, 40, 70, 70), myTexture, string.Empty)) {
					Common.PlayForcedSound("btnclick");
					isPaused = false;
					Time.timeScale = 1;
                    uiStateObj.SetActive(true);
					//unpause the game
				}
				
				if(!isMulti)
					return;
			}
		}

		if(state == ST_READY) {
			if(mapID == 1) {
				DrawOutline(GameUI.ResizeGUI(Screen.width * 0.5f - 170, Screen.height * 0.5f - 10, 200, 20), "FIND THE EXIT!", 3, GameUI.bigStyle);
				myTexture = (Texture)Resources.Load("minimapexit", typeof(Texture));
				GUI.DrawTexture(GameUI.ResizeGUI(Screen.width * 0.5f + 180, Screen.height * 0.5f - 16, 45, 65), myTexture);
			} else {
				DrawOutline(GameUI.ResizeGUI(Screen.width * 0.5f - 100, Screen.height * 0.5f - 10, 200, 20), "READY!", 3, GameUI.bigStyle);
			}
		}
		
		// While the stage is cleared, the local player's invulnerability is refreshed 30 frames
		// ahead and network sends are blocked for two frames, on every pass.
		if(state == ST_STAGECLEAR) {
			if(Player.GetMyPlayer()) {
				Player.GetMyPlayer().invFrame = Common.FrameCount() + 30;
			}
			Common.blockSendFrame = Common.FrameCount() + 2;
			// After 480 frames the stage-clear panel takes over from the banners. Map 11 and boss
			// rounds show a winner image from mapRndID % 4 after frame 120.
			if(stateFrame > 480) {
				if(!uiStageClear.GetActive()) {
                    uiStageClear.SetActive(true);
                }
			} else if(mapID == 11) {
				if(stateFrame > 120) {
					myTexture = (Texture)Resources.Load("winner" + Common.mapRndID % 4, typeof(Texture));
					GUI.DrawTexture(GameUI.ResizeGUI(470, 90, 270, 270), myTexture);
					DrawOutline(GameUI.ResizeGUI(Screen.width * 0.5f - 220, 360, 200, 20), "OMG YOU ARE CRAZY!", 3, GameUI.bigStyle);
				}
			} else if(bossList.Count > 0) { //last stage 
				if(stateFrame > 120) {
					myTexture = (Texture)Resources.Load("winner" + Common.mapRndID % 4, typeof(Texture));
					GUI.DrawTexture(GameUI.ResizeGUI(470, 90, 270, 270), myTexture);
					DrawOutline(GameUI.ResizeGUI(Screen.width * 0.5f - 200, 360, 200, 20), "A WINNER IS YOU!", 3, GameUI.bigStyle);
				}
			} else { //normal
				DrawOutline(GameUI.ResizeGUI(Screen.width * 0.5f - 150, Screen.height * 0.5f - 20, 200, 20), "EXIT FOUND!", 3, GameUI.bigStyle);
				DrawOutline(GameUI.ResizeGUI(Screen.width * 0.5f - 250, Screen.height * 0.5f + 20, 200, 20), "JOURNEY TO NEXT LEVEL", 3, GameUI.bigStyle);
			}
		} else {
            if (uiStageClear.GetActive())
            {
                uiStageClear.SetActive(false);
            }
		}

		// The fade mask is drawn last, so it covers every screen drawn above it.
		if(GameUI.opacityWhite > 0) {
			GUI.color = new Color(1, 1, 1, GameUI.opacityWhite);
			myTexture = (Texture)Resources.Load("maskblack", typeof(Texture));
			GUI.DrawTexture(ResizeGUI(0, 0, Screen.width, Screen.height), myTexture);
		}
	}

    /// <summary>
    /// Posts signup fields to the server and waits for the reply. A network error or an "error"
    /// status shows a message; an error status also drops the token and logs out. On "success" the
    /// token is stored. A new account gets the local save uploaded through saveRecord and returns
    /// to the title; an existing account has its server save loaded instead.
    /// </summary>
    private IEnumerator signup(string newUserName, string newEmail, string newPassword)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", newUserName);
        form.AddField("password", newPassword);
        form.AddField("email", newEmail);
        form.AddField("game", "DungeonTimeTurbo");

        showLoading = true;
        WWW w = new WWW(SERVERURL + "/signup", form);
        yield return w;
        showLoading = false;
        if (!string.IsNullOrEmpty(w.error))
        {
            print(w.error);
            msgBoxState = "signup error";
            msgBoxStr = "Signup error";
        }
        else
        {
            var n = JSONNode.Parse(w.text);
            string serverState = n["status"];
            print(n["status"]);
            if (serverState == "error")
            {
                msgBoxState = "signup error";
                msgBoxStr = n["message"];

                PlayerPrefs.DeleteKey("serverToken");
                serverToken = string.Empty;
                isLogin = false;
                saveRecord();
            }
            if (serverState == "success")
            {
                serverToken = n["payload"]["token"];
                PlayerPrefs.SetString("serverToken", serverToken);
                PlayerPrefs.Save();

                isLogin = true;
                if (n["payload"]["isNewUser"].AsBool == true)
                {
                    saveRecord();
                    setState(ST_TITLE);
                }
                else
                {
                    StartCoroutine(loadFromServer());
                }
            }
        }
    }

    /// <summary>
    /// Posts the hashed login and handles the reply like signup. An error removes the stored token
    /// key and saves with isLogin false. Success stores the token and then loads the server save.
    /// </summary>
    private IEnumerator login(string newUserName, string newPassword)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", newUserName);
        form.AddField("password", newPassword);
        form.AddField("game", "DungeonTimeTurbo");

        showLoading = true;
        WWW w = new WWW(SERVERURL + "/login", form);
        yield return w;
        showLoading = false;
        if (!string.IsNullOrEmpty(w.error))
        {
            print(w.error);
            msgBoxState = "Login error";
            msgBoxStr = "Login error";
        }
        else
        {
            var n = JSONNode.Parse(w.text);
            string serverState = n["status"];
            print(n["status"]);
            if (serverState == "error")
            {
                msgBoxState = "Login error";
                msgBoxStr = n["message"];

                PlayerPrefs.DeleteKey("serverToken");
                isLogin = false;
                saveRecord();
            }
            if (serverState == "success")
            {
                serverToken = n["payload"]["token"];
                PlayerPrefs.SetString("serverToken", serverToken);
                PlayerPrefs.Save();

                isLogin = true;
                StartCoroutine(loadFromServer());
            }
        }
    }

    /// <summary>
    /// Posts the same form as login, built from the static newUserName and newPassword fields, and
    /// handles the reply the same way.
    /// </summary>
    private IEnumerator loginfb(string thirdPartyId, string accessToken, string platform)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", newUserName);
        form.AddField("password", newPassword);
        form.AddField("game", "DungeonTimeTurbo");

        showLoading = true;
        WWW w = new WWW(SERVERURL + "/login", form);
        yield return w;
        showLoading = false;
        if (!string.IsNullOrEmpty(w.error))
        {
            print(w.error);
            msgBoxState = "Login error";
            msgBoxStr = "Login error";
        }
        else
        {
            var n = JSONNode.Parse(w.text);
            string serverState = n["status"];
            print(n["status"]);
            if (serverState == "error")
            {
                msgBoxState = "Login error";
                msgBoxStr = n["message"];

                PlayerPrefs.DeleteKey("serverToken");
                isLogin = false;
                saveRecord();
            }
            if (serverState == "success")
            {
                serverToken = n["payload"]["token"];
                PlayerPrefs.SetString("serverToken", serverToken);
                PlayerPrefs.Save();

                isLogin = true;
                StartCoroutine(loadFromServer());
            }
        }
    }
    /// <summary>
    /// Uploads settings, play count, per-character levels, XP, stage unlocks and the full-unlock
    /// flag as one JSON string in the "data" field, with the token in the query. While it runs,
    /// showLoading puts "Please wait" on screens that check it.
    /// </summary>
    private IEnumerator saveToServer()
    {
        WWWForm form = new WWWForm();
        var gameData = new JSONObject(JSONObject.Type.OBJECT);
        gameData.AddField("qualityLevel", GameUI.qualityLevel);
        gameData.AddField("hasRated", GameUI.hasRated);
        gameData.AddField("hasSound", GameUI.hasSound);
        gameData.AddField("hasMusic", GameUI.hasMusic);
        gameData.AddField("playCount", GameUI.playCount);
        for (int i = 1; i <= 4; i++)
        {
            gameData.AddField("myLevel" + i, GameUI.myLevel[i]);
            gameData.AddField("myXP" + i, GameUI.myXP[i]);
            gameData.AddField("unlockedStageID0_" + i, GameUI.unlockedStageID[0, i]);
            gameData.AddField("unlockedStageID1_" + i, GameUI.unlockedStageID[1, i]);
        }
        gameData.AddField("isFullUnlock", GameUI.isFullUnlock);
        form.AddField("data", gameData.ToString());

        showLoading = true;
        WWW w = new WWW(SERVERURL + "/sharedobject?token=" + serverToken, form);
        yield return w;
        showLoading = false;
        if (!string.IsNullOrEmpty(w.error))
        {
            print(w.error);
            msgBoxState = "save error";
            msgBoxStr = "save error";
        }
        else
        {
            var n = JSONNode.Parse(w.text);
            string serverState = n["status"];
            print("save " + n["status"]);
            if (serverState == "error")
            {
                msgBoxState = "Save error";
                msgBoxStr = n["message"];
            }
        }
    }

    /// <summary>
    /// Fetches the saved JSON for the current token and hands a successful reply to
    /// applyServerData. Errors only set the message box.
    /// </summary>
    private IEnumerator loadFromServer()
    {
        showLoading = true;
        WWW w = new WWW(SERVERURL + "/sharedobject?token=" + serverToken);
        yield return w;

        showLoading = false;
        if (!string.IsNullOrEmpty(w.error))
        {
            print(w.error);
            msgBoxState = "load error";
            msgBoxStr = "load error";
        }
        else
        {
            serverGameData = JSONNode.Parse(w.text);
            string serverState = serverGameData["status"];
            print("load " + serverGameData["status"]);
            if (serverState == "error")
            {
                msgBoxState = "load error";
                msgBoxStr = serverGameData["message"];
            }
            if (serverState == "success")
            {
                applyServerData(serverGameData);
            }
        }
    }

    /// <summary>
    /// Copies server progress into the static fields. The payload is itself a JSON string, so it is
    /// parsed a second time. XP is capped as in loadRecord, and a level below 1 brings in first-run
    /// defaults. The values are only in memory until the next saveRecord, and the screen returns to
    /// the title.
    /// </summary>
    void applyServerData(JSONNode n)
    {
        if (n == null)
        {
            return;
        }
        var gd = JSONNode.Parse(n["payload"]);
        print("applyServerData");
        GameUI.qualityLevel = gd["qualityLevel"].AsInt;
        GameUI.hasRated = gd["hasRated"].AsBool;
        GameUI.hasSound = gd["hasSound"].AsBool;
        GameUI.hasMusic = gd["hasMusic"].AsBool;
        GameUI.playCount = gd["playCount"].AsInt;
        for (int i = 1; i <= 4; i++)
        {
            GameUI.myLevel[i] = gd["myLevel" + i].AsInt;
            GameUI.myXP[i] = gd["myXP" + i].AsFloat;
            if (GameUI.myXP[i] > GameUI.getMaxXP(GameUI.myLevel[i]))
                GameUI.myXP[i] = GameUI.getMaxXP(GameUI.myLevel[i]);
            GameUI.unlockedStageID[0, i] = gd["unlockedStageID0_" + i].AsInt;
            GameUI.unlockedStageID[1, i] = gd["unlockedStageID1_" + i].AsInt;
        }
        GameUI.isFullUnlock = gd["isFullUnlock"].AsBool;
        if (GameUI.myLevel[1] < 1)
        {
            print("init record");
            for (int i = 1; i <= 4; i++)
            {
                myLevel[i] = 1;
                myXP[i] = 0;
                unlockedStageID[0, i] = 1;
                unlockedStageID[1, i] = 1;
            }
            GameUI.hasSound = GameUI.hasMusic = true;
            qualityLevel = 0;
            if (deviceWidth > 1200)
                qualityLevel = 1;

            GameUI.isFullUnlock = false;
            unlockedChars[2] = true; //not locked.  must be set true

            GameUI.totalCoins = startCoins;
        }
        setState(GameUI.ST_TITLE);
    }
	
	/// <summary>
	/// Records the field in btnList. If a controller-opened keyboard has finished for this rect,
	/// its text replaces the field's value. An empty keyboard result counts as no input, so it
	/// cannot clear the field.
	/// </summary>
	public string LanrazoTextField(Rect position, string text, GUIStyle style) {
		btnList.Add(position);
		//gen virtual keyboard
		string b = isKeyboardHit (position, TouchScreenKeyboardType.EmailAddress);
		if(b != string.Empty) {
			text = b;
		}
		
		return GUI.TextField(position, text, style);
	}
	
	/// <summary>
	/// Password version of LanrazoTextField, using the default keyboard type, which isKeyboardHit
	/// opens as secure.
	/// </summary>
	public string LanrazoPasswordField(Rect position, string password, char maskChar, GUIStyle style) {
		btnList.Add(position);
		//gen virtual keyboard
		string b = isKeyboardHit (position, TouchScreenKeyboardType.Default);
		if(b != string.Empty) {
			password = b;
		}
		
		return GUI.PasswordField(position, password,maskChar, style);
	}
	
	/// <summary>
	/// Returns true on a normal GUI click, or on controller A or B while this button is the
	/// selected one.
	/// </summary>
	public bool LanrazoButton(Rect position, Texture texture, string text) {
		btnList.Add(position);
		return GUI.Button(position, texture, text) || isControllerHit(position);
	}
	public bool LanrazoButton(Rect position, string text, GUIStyle style) {
		btnList.Add(position);
		return GUI.Button(position, text, style) || isControllerHit(position);
	}
	
	/// <summary>
	/// While a controller is in use and this rect is the selected one, it draws the pointer, and A
	/// or B opens an on-screen keyboard focused on the field named last. IndexOf matches the first
	/// equal rect, so controls with identical rects share one index. The keyboard's text is
	/// returned once when it reports done for the same rect, otherwise an empty string.
	/// </summary>
	private string isKeyboardHit(Rect position, TouchScreenKeyboardType keyboardType) {
		if(btnList.Count <= controllerSelectedIndex) {
			return string.Empty;
		}
        if (Rewired.ReInput.isReady && isControllerControl && btnList.IndexOf(position) == controllerSelectedIndex)
        {
            //draw pointer
            Texture myTexture = (Texture)Resources.Load("pointer", typeof(Texture));
			GUI.DrawTexture(new Rect(GameUI.ResizeGUI(position.center.x + position.width / 2 - 20, position.center.y, 70, 70)), myTexture);
			
			if(Event.current.type == EventType.Layout) {
				if(controllerPlayer.GetButtonDown("BtnA") || controllerPlayer.GetButtonDown("BtnB")) {
					if(nextControlName != string.Empty && isKeyboardOpened == false) {
						isKeyboardOpened = true;
						keyboardTextBoxPos = position;
						GUI.FocusControl(nextControlName);
						nextControlName = string.Empty;
						keyboard = TouchScreenKeyboard.Open(string.Empty, keyboardType, false, false, keyboardType == TouchScreenKeyboardType.Default);
					}
				}
			}
		}
		
		if(isKeyboardOpened && position == keyboardTextBoxPos && keyboard.done == true) {
			isKeyboardOpened = false;
			return keyboard.text;
		}
		return string.Empty;
	}

	/// <summary>
	/// A controller press counts only for the selected control, and only on menus or while an
	/// in-game state is paused. During live play the HUD buttons ignore controller A and B.
	/// </summary>
	private bool isControllerHit(Rect position) {
		if(btnList.Count <= controllerSelectedIndex) {
			return false;
		}
        if (Rewired.ReInput.isReady && isControllerControl && btnList.IndexOf(position) == controllerSelectedIndex)
        {
            if ((GameUI.state == ST_GAME || GameUI.state == ST_READY || GameUI.state == ST_STAGECLEAR || GameUI.state == ST_GAMEOVER) && GameUI.isPaused || (GameUI.state != ST_GAME && GameUI.state != ST_READY && GameUI.state != ST_STAGECLEAR && GameUI.state != ST_GAMEOVER))
            {
                //draw pointer
                Texture myTexture = (Texture)Resources.Load("pointer", typeof(Texture));
                GUI.DrawTexture(new Rect(GameUI.ResizeGUI(position.center.x, position.center.y, 70, 70)), myTexture);
                if (Event.current.type == EventType.Layout)
                {
                    if (controllerPlayer.GetButtonDown("BtnA") || controllerPlayer.GetButtonDown("BtnB"))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
	}
	/// <summary>
	/// Sets Unity's name for the next control and keeps a copy for isKeyboardHit to focus.
	/// </summary>
	private void LanrazoSetNextControlName(string text) {
		nextControlName = text;
		GUI.SetNextControlName(text);
	}
	
	/// <summary>
	/// Plays a rewarded video only when the "rewardedVideo" placement is ready; otherwise nothing
	/// happens and no reward is given.
	/// </summary>
	public void showAds() {
		if (Advertisement.IsReady("rewardedVideo"))
		{
			print("show ads");
			ShowOptions options = new ShowOptions {
				resultCallback = HandleShowResult
			};
			Advertisement.Show("rewardedVideo", options);
		}
	}
	
	
	/// <summary>
	/// Grants the reward for whatever screen is open. In the shop it adds 50 coins. On game over it
	/// continues the run and then adds one life. On character selection it starts the game. Music
	/// resumes first in every case.
	/// </summary>
	public void finlishedAds() {
		Common.music.Play();
		print("finished ads");
		if(uiShop.GetActive()) {
			totalCoins += 50;
		}
		
		else if(uiGameOver.GetActive()) { //watch ads and continue
			uiGameOver.SetActive(false);
			Continue("ads");
			maxLives ++;
		}
		
		else if(state == ST_SELECT) { //unlocked chars with ads watch	
			startGame();
		}
	}
	
	/// <summary>
	/// Only a finished video grants the reward; skipped or failed videos are just logged.
	/// </summary>
	void HandleShowResult (ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			Debug.Log ("Video completed. User rewarded.");
			finlishedAds();
			break;
		case ShowResult.Skipped:
			Debug.LogWarning("Video was skipped.");
			break;
		case ShowResult.Failed:
			Debug.LogError("Video failed to show.");
			break;
		}
	}
	
	//----------------------------
	// startGame
	//----------------------------
	private void startGame() {
        if (GameUI.isMulti)
        {
            GameUI.setState(GameUI.ST_LOBBY); //click start btn go to game 
        }
        else
        {
            GameUI.setState(GameUI.ST_CHOOSESTAGE); //click start btn go to game 
        }
		
	}

    /// <summary>
    /// Restores the local player after a continue. Ammo is lower than at a stage start: 2, 3 from
    /// level 4, 4 from level 9. HP is refilled, the player gets 180 frames of flashing and
    /// invulnerability, velocity and damage are reset, and the player is warped to landing point 10
    /// on map 11 or to the last validPos elsewhere. The character controller is enabled again.
    /// </summary>
    public void respawnPlayer()
    {
        myAmmo = 2;
        if (myLevel[myCharID] >= 4)
            myAmmo = 3;
        if (myLevel[myCharID] >= 9)
            myAmmo = 4;
        Player.GetMyPlayer().hp = Player.GetMyPlayer().maxHP;
        Player.GetMyPlayer().setState(Player.GetMyPlayer().defaultState);
        Player.GetMyPlayer().flashFrame = 180;
        Player.GetMyPlayer().invFrame = Common.FrameCount() + 180;
        Player.GetMyPlayer().vel = Vector3.zero;

        Player.GetMyPlayer().damage = Player.GetMyPlayer().baseDamage;
        //warp to starting point
        if (mapID == 11)
        {
            MapManager.setLandingPos(Player.GetMyPlayer(), 10);
        }
        else
        {
            Player pl = Player.GetMyPlayer();
            Vector3 plTargetPos = Player.GetMyPlayer().validPos;
            Player.GetMyPlayer().transform.position = plTargetPos;
            pl.pos = plTargetPos;
        }

        Player.GetMyPlayer().GetComponent<CharacterController>().enabled = true;
    }

    /// <summary>
    /// Resumes after death in one of four ways and reports the chosen way and the coin count to
    /// analytics. "hearts" uses up a life, "coins" pays continueCoinsCost, and "ads" is free.
    /// Anything else either has the master client restart the map or respawns a single player at
    /// the checkpoint.
    /// </summary>
    public void Continue(string ContinueType)
	{
        UnityEngine.Analytics.Analytics.CustomEvent("Continue()", new Dictionary<string, object>
        {
            { "ContinueType", ContinueType },
            { "coins", totalCoins }
        });
		
		if (ContinueType == "hearts")
		{
			// Lives are checked before the death is counted. With 1 life left, the player
			// continues and is then at 0. At 0 the shop opens instead.
			if(getLivesCount() > 0) {
            	myDeath++;
            	respawnPlayer();
	            setState(GameUI.ST_GAME);
	            Time.timeScale = 1;
	            if (uiGameOver.GetActive()) {
	                uiGameOver.SetActive(false);
	            }
            } else {
            	uiShop.SetActive(true);
            }
			 
		}
		else if (ContinueType == "coins")
		{
			// At 120 coins a continue leaves 70. Below 50 the shop opens instead.
			if (totalCoins >= continueCoinsCost) {
			    totalCoins -= continueCoinsCost;
				respawnPlayer();
			    setState(GameUI.ST_GAME);
			    Time.timeScale = 1;
			    if (uiGameOver.GetActive()) {
			        uiGameOver.SetActive(false);
			    }
			} else {
				uiShop.SetActive(true);
			}
		}
		else if (ContinueType == "ads")
		{
			respawnPlayer();
		    setState(GameUI.ST_GAME);
		    Time.timeScale = 1;
		    if (uiGameOver.GetActive()) {
		        uiGameOver.SetActive(false);
		    }
		} else {

            if (uiGameOver.GetActive())
            {
                uiGameOver.SetActive(false);
            }
            Common.blockSendFrame = Common.FrameCount() + 2;

            // The master client restarts only after 180 frames in the state. state is set to 0
            // directly before the restart is broadcast.
            if (PhotonNetwork.player.isMasterClient && stateFrame > 180)
            {
                state = 0;
                Common.GetInstance().sendRestartMap();
            }
            if (!isMulti)
            {
                respawnPlayer();
                Player pl = Player.GetMyPlayer();
                Vector3 plTargetPos = MapManager.checkPointPos;
                Player.GetMyPlayer().transform.position = plTargetPos;
                pl.pos = plTargetPos;

                setState(ST_GAME);
                Time.timeScale = 1;
                if (uiGameOver.GetActive())
                {
                    uiGameOver.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Scales a rect from the 1200x750 design space to the current screen. On 1920x1080, (600, 375,
    /// 120, 75) becomes (960, 540, 192, 108). Width and height are scaled on separate axes, so
    /// shapes stretch when the aspect ratio differs from 1.6.
    /// </summary>
    public static Rect ResizeGUI(float x, float y, float w, float h)
    {
        return ResizeGUI(new Rect(x, y, w, h));
    }

    public static Rect ResizeGUI(Rect _rect)
    {
        float FilScreenWidth = _rect.width / 1200;
        float rectWidth = FilScreenWidth * Screen.width;
        float FilScreenHeight = _rect.height / 750;
        float rectHeight = FilScreenHeight * Screen.height;
        float rectX = _rect.x / 1200 * Screen.width;
        float rectY = _rect.y / 750 * Screen.height;
        return new Rect(rectX, rectY, rectWidth, rectHeight);
    }

    public void showShop()
    {
        uiShop.SetActive(true);
    }

    public void closeShop()
    {
        uiShop.SetActive(false);
    }

	/// <summary>
	/// An unlocked skin starts the game through finlishedAds' character-selection branch. A locked
	/// skin plays a rewarded ad, and finishing it starts the game the same way; the skin is not
	/// marked unlocked here.
	/// </summary>
	public void chooseChar() {
        Common.PlayForcedSound("btnstart");
        if (unlockedChars[mySkinID])
        {
			finlishedAds();
		}
		else {
			showAds();
		}
	}	

    public void showDraw()
    {
        GameUI.setState(ST_DRAW);
    }

    public void closeDraw()
    {
        GameUI.setState(ST_SELECT);
    }

    /// <summary>
    /// After a stage-clear panel: in multiplayer, a map of 11 or higher goes to the ending.
    /// Otherwise the master client moves to the next map, capped at 11, and broadcasts it with a
    /// new seed. A single player goes to the ending after map 11, or back to stage choice
    /// otherwise.
    /// </summary>
    public void onDoneClearStage()
    {
        if (isMulti && mapID >= 11)
        {
            MapManager.GetInstance().removeRooms();
            GameUI.setState(ST_STORY0 + 5);
            return;
        }

        if (PhotonNetwork.player.isMasterClient)
        {
            state = 0;
            mapID++;
            if (mapID > 11)
                mapID = 11;
            PhotonMenu.getInstance().setMapName("map" + mapID);
            Common.GetInstance().sendChooseMap(mapID, Common.RndReal(100));
        }
        if (!isMulti)
        {
            if (mapID == 11)
            {
                MapManager.GetInstance().removeRooms();
                GameUI.setState(ST_STORY0 + 5);
            }
            else
            { //back to map chooser
                GameUI.setState(ST_CHOOSESTAGE);
            }
        }
    }

    /// <summary>
    /// Opens the developer's store page in the platform browser.
    /// </summary>
    public void moreGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/developer?id=YOUR_DEVELOPER_ID&hl=en");
    }
}
