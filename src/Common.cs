/*
 * Common is a scene-wide helper and network hub. It keeps a fixed table of random values, read
 * through index cursors so clients that share a cursor get the same numbers, and plays sounds with
 * per-category frame throttles. It also offers distance, ground-height and angle helpers, turns
 * touch and controller input into the GameUI joystick fields, and drives per-frame game state.
 * Photon RPCs come in send/receive pairs: each sendX returns early outside multiplayer, otherwise
 * it RPCs receiveX to PhotonTargets.All, so the sender runs the receiver too. FixedUpdate advances
 * frameCount, the clock for the throttles, send blocks and periodic sends. Start creates the audio
 * sources and fills rndList, so it must run before sounds play or Rnd is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.CrashLog;

public class Common : MonoBehaviour
{
    /// <summary>
    /// Frame number before which PlaySound drops requests; it is set to FrameCount() plus the
    /// caller's blockFrames each time a sound plays.
    /// </summary>
    private static int blockSoundFrame;
    /// <summary>
    /// Same throttle as blockSoundFrame, but only for PlayShotSound, so shots and general sounds do
    /// not block each other.
    /// </summary>
    private static int blockShotSound;
    /// <summary>
    /// Separate throttle for PlayDieSound, independent of the other two sound windows.
    /// </summary>
    private static int blockDieSound;
    /// <summary>
    /// Cursor into rndList for Rnd. It is advanced before each read, so after setRndID(n) the first
    /// value used is index n+1, wrapping from 999 to 0.
    /// </summary>
    public static int rndID;
    /// <summary>
    /// Second cursor, used only by RndMap, so map-generation draws do not shift the sequence that
    /// Rnd returns.
    /// </summary>
    public static int rndIDMap;
    /// <summary>
    /// Seed from receiveChooseMap or receiveGameStatus, kept so sendGameStatus can pass it to
    /// joining clients.
    /// </summary>
    public static int mapRndID;
    /// <summary>
    /// sendDamage and sendAction drop their RPC while frameCount is less than or equal to this
    /// value.
    /// </summary>
    public static int blockSendFrame;
    /// <summary>
    /// Counter advanced only in FixedUpdate, which skips it in dev mode and while the game-over UI
    /// is active, so every frame-based timer freezes then.
    /// </summary>
    public static int frameCount;
    /// <summary>
    /// Set once game status has been sent or applied; receiveGameStatus applies the status only on
    /// the first receipt.
    /// </summary>
    public static bool hasGameStatus;
    public static AudioSource audio;
    public static AudioSource music;
    /// <summary>
    /// Name of the last music resource loaded, compared in PlayMusic so a request for the track
    /// already playing does not restart it.
    /// </summary>
    private static string oldMusicURL;
    public static LayerMask layerMask;
    public GameObject[] ui;

    /// <summary>
    /// Singleton set in Awake; every send method passes it to PhotonView.Get to find the view that
    /// carries the RPCs.
    /// </summary>
    private static Common common = null;
    /// <summary>
    /// Working copy of rndTable, filled in Start. Until then all entries are zero, so every Rnd and
    /// RndMap call returns 0.
    /// </summary>
    private static double[] rndList = new double[1000];

    /// <summary>
    /// Fixed sequence of 1000 values that Start copies into rndList. All copies of the program hold
    /// the same table, so equal indices give equal results across clients.
    /// </summary>
    private static readonly double[] rndTable = new double[]
    {
        0.87, 0.22, 0.87, 0.89, 0.69, 0.11, 0.76, 0.89, 0.52, 0.42,
        0.4, 0.76, 0.28, 0.39, 0.54, 0, 0.53, 0.21, 0.24, 0.22,
        0.87, 0.97, 0.16, 0.11, 0.4, 0.84, 0.16, 0.15, 0.05, 0.99,
        0.94, 0.18, 0.71, 0.57, 0.09, 0.74, 0.45, 0.9, 0.5, 0.51,
        0.76, 0.27, 0.65, 0.96, 0.8, 0.1, 0.07, 0.97, 0.03, 0.15,
        0.87, 0.23, 0.54, 0.09, 0.16, 0.74, 0.17, 0.76, 0.86, 0.66,
        0.68, 0.39, 0.88, 0.61, 0.14, 0, 0.55, 0.87, 0.2, 0.3,
        0.76, 0.97, 0.75, 0.48, 0.8, 0.73, 0.71, 0.48, 0.13, 0.86,
        0.41, 0.12, 0, 0.44, 0.82, 0.17, 0.77, 0.06, 0.32, 0.02,
        0.1, 0.95, 0.92, 0.89, 0.64, 0.85, 0.44, 0.89, 0.35, 0.97,
        0.88, 0.88, 0.7, 0.34, 0.53, 0.6, 0.13, 0.41, 0.9, 0.41,
        0.07, 0.61, 0.05, 0.62, 0.97, 0.11, 0.49, 0.05, 0.93, 0.86,
        0.72, 0.27, 0.58, 0.11, 0.85, 0.58, 0.92, 0.86, 0.38, 0.25,
        0.49, 0.95, 0.45, 0.41, 0.97, 0.8, 0.52, 0.5, 0.97, 0.6,
        0.39, 0.15, 0.47, 0.65, 0.22, 0.9, 0.53, 0.18, 0.33, 0.09,
        0.9, 0.24, 0.49, 0.23, 0.64, 0.05, 0.88, 0.64, 0.14, 0.07,
        0.89, 0.75, 0.89, 0.13, 0.76, 0.88, 0.82, 0.54, 0.48, 0.12,
        0.72, 0.01, 0.33, 0.86, 0.27, 0.98, 0.43, 0.61, 0.94, 0.22,
        0.75, 0.89, 0.84, 0.95, 0.49, 0.96, 0.53, 0.38, 0.76, 0.9,
        0.01, 0.35, 0.75, 0.27, 0.72, 0.85, 0.7, 0.19, 0.77, 0.46,
        0.7, 0.79, 0.83, 0.28, 0.22, 0.85, 0.06, 0.3, 0.21, 0.36,
        0.14, 0.37, 0.48, 0.06, 0.18, 0.43, 0.2, 0.82, 0.86, 0.77,
        0.56, 0.06, 0.82, 0.53, 0.88, 0.89, 0.22, 0.85, 0.55, 0.85,
        0.99, 0.28, 0.85, 0.43, 0.8, 0.79, 0.77, 0.91, 0.26, 0.47,
        0.13, 0.53, 0.86, 0.97, 0.69, 0.21, 0, 0.04, 0.27, 0.46,
        0.68, 0.26, 0.07, 0.58, 0.99, 0.18, 0.72, 0.6, 0.97, 0.25,
        0.23, 0.1, 0.84, 0.91, 0.56, 0.15, 0.03, 0.24, 0.84, 0.99,
        0.04, 0.19, 0.44, 0.65, 0.1, 0.97, 0.91, 0.37, 0.73, 0.37,
        0.47, 0.82, 0.43, 0.7, 0.31, 0.01, 0.8, 0.12, 0.64, 0.63,
        0.44, 0.54, 0.59, 0.32, 0.32, 0.31, 0.24, 0.36, 0.59, 0.19,
        0.54, 0.52, 0.04, 0.14, 0.22, 0.1, 0.21, 0.26, 0.88, 0.54,
        0.65, 0.62, 0.51, 0.74, 0.25, 0.35, 0.82, 0.71, 0.64, 0.59,
        0.55, 0.89, 0.05, 0.48, 0.46, 0.37, 0.66, 0.13, 0.84, 0.45,
        0.54, 0.16, 0.74, 0.28, 0.52, 0.88, 0.63, 0.6, 0.04, 0.36,
        0.45, 0, 0.12, 0.67, 0.93, 0.1, 0.29, 0.49, 0.3, 0.62,
        0.79, 0.65, 0.31, 0.39, 0.13, 0.7, 0.85, 0.53, 0.5, 0.3,
        0.78, 0.35, 0.73, 0.53, 0.42, 0.51, 0.92, 0.46, 0.46, 0.49,
        0.08, 0.73, 0.35, 0.62, 0.23, 0.24, 0.99, 0.63, 0.29, 0.82,
        0.88, 0.28, 0.35, 0.24, 0.69, 0.89, 0.94, 0.94, 0.19, 0.92,
        0.81, 0.9, 0.42, 0.49, 0.17, 0.18, 0.28, 0.77, 0.15, 0.46,
        0.6, 0.01, 0.91, 0.52, 0.37, 0.6, 0.14, 0.11, 0.02, 0.22,
        0.2, 0.58, 0.73, 0.92, 0.66, 0.53, 0.39, 0.99, 0.14, 0.14,
        0.51, 0.68, 0.85, 0.78, 0.67, 0.28, 0.95, 0.4, 0.37, 0.15,
        0.77, 0.76, 0.41, 0.94, 0.89, 0.19, 0.18, 0.69, 0.3, 0.48,
        0.42, 0.19, 0.89, 0.83, 0.32, 0.98, 0.63, 0.63, 0.32, 0.11,
        0.74, 0.91, 0.89, 0.25, 0.13, 0.93, 0.44, 0.62, 0.11, 0.29,
        0.38, 0.71, 0.92, 0.59, 0.47, 0.01, 0.43, 0.16, 0.85, 0.69,
        0.54, 0.87, 0.78, 0.96, 0.05, 0.64, 0.65, 0.91, 0.16, 0.44,
        0.57, 0.16, 0.5, 0.44, 0.67, 0.06, 0.59, 0.06, 0.88, 0.97,
        0.83, 0.54, 0.53, 0.5, 0.84, 0.11, 0.19, 0.36, 0.76, 0.97,
        0.11, 0.4, 0.58, 0.23, 0.98, 0.19, 0.23, 0.5, 0.62, 0.28,
        0.03, 0.77, 0.6, 0.42, 0.45, 0.88, 0, 0.8, 0.85, 0.58,
        0.85, 0.37, 0.54, 0.48, 0.15, 0.88, 0.7, 0.86, 0.74, 0.27,
        0.17, 0.92, 0.81, 0.86, 0.31, 0.5, 0.51, 0.41, 0.45, 0.64,
        0.95, 0.05, 0.67, 0.39, 0.78, 0.47, 0.87, 0.23, 0.57, 0.59,
        0.39, 0.71, 0.22, 0.86, 0.01, 0.26, 0.61, 0, 0.28, 0.92,
        0.34, 0.85, 0.45, 0.02, 0.98, 0.49, 0.02, 0.43, 0.34, 0.08,
        0.57, 0.5, 0.01, 0.08, 0.22, 0.84, 0.28, 0.16, 0.36, 0.74,
        0.84, 0.92, 0.72, 0.52, 0.87, 0.76, 0.1, 0, 0.38, 0.32,
        0.52, 0.43, 0.47, 0.03, 0.65, 0.04, 0.7, 0.71, 0.64, 0.74,
        0.48, 0.75, 0.36, 0.31, 0.84, 0.33, 0.35, 0.45, 0.27, 0.72,
        0.79, 0.12, 0.95, 0.16, 0.31, 0.49, 0.07, 0.49, 0.11, 0.38,
        0.18, 0.35, 0.9, 0.1, 0.87, 0.26, 0.39, 0.13, 0.69, 0.18,
        0.61, 0.29, 0.31, 0.42, 0.87, 0.22, 0.3, 0.89, 0.22, 0.9,
        0.2, 0.07, 0.88, 0.04, 0.05, 0.84, 0.34, 0.33, 0.96, 0.66,
        0.39, 0.86, 0.91, 0.67, 0.61, 0.47, 0.26, 0.77, 0.21, 0.1,
        0.04, 0.33, 0.75, 0.97, 0.55, 0.98, 0.39, 0.3, 0.37, 0.77,
        0.9, 0.95, 0.13, 0.59, 0.88, 0.56, 0.31, 0.13, 0.63, 0.86,
        0.41, 0.91, 0.06, 0.78, 0.14, 0.1, 0.47, 0.68, 0.28, 0.57,
        0.51, 0.13, 0.42, 0.87, 0.55, 0.31, 0.68, 0.46, 0.13, 0.5,
        0.75, 0.64, 0.1, 0.34, 0.05, 0.79, 0.71, 0.22, 0.86, 0.86,
        0.79, 0.17, 0.87, 0.16, 0.33, 0.77, 0.07, 0.41, 0.1, 0,
        0.88, 0.94, 0.15, 0, 0.53, 0.36, 0.45, 0.59, 0.14, 0.51,
        0.82, 0.82, 0.11, 0.79, 0.05, 0.36, 0.83, 0.74, 0.94, 0.28,
        0.51, 0.39, 0.19, 0.86, 0.6, 0.83, 0.71, 0.93, 0.03, 0.78,
        0.48, 0.76, 0.59, 0.85, 0.73, 0.42, 0.32, 0.72, 0.5, 0.76,
        0.87, 0.22, 0.46, 0.03, 0.62, 0.26, 0.69, 0.61, 0.95, 0.27,
        0.97, 0.06, 0.63, 0.92, 0.67, 0.05, 0.36, 0.06, 0.6, 0.71,
        0.01, 0.74, 0.08, 0.9, 0.98, 0.88, 0.05, 0.38, 0.23, 0.19,
        0.17, 0.59, 0.65, 0.06, 0.78, 0, 0.24, 0.53, 0.21, 0.61,
        0.08, 0.72, 0.44, 0, 0.31, 0.79, 0.81, 0.45, 0.82, 0.54,
        0.23, 0.91, 0.6, 0.81, 0.53, 0.69, 0.54, 0.89, 0.41, 0.27,
        0.87, 0.02, 0.62, 0.49, 0.1, 0.79, 0.53, 0.08, 0.28, 0.08,
        0.71, 0.85, 0.38, 0.95, 0.5, 0.09, 0.57, 0.77, 0.17, 0.01,
        0.12, 0.37, 0.87, 0.17, 0.48, 0.28, 0.67, 0.91, 0, 0.97,
        0.45, 0.68, 0.31, 0.6, 0.29, 0.22, 0.38, 0.93, 0.11, 0.54,
        0.28, 0.36, 0.37, 0.15, 0.82, 0.62, 0.01, 0.71, 0.67, 0.17,
        0.05, 0.41, 0.06, 0.62, 0.21, 0.22, 0.07, 0.15, 0.54, 0.22,
        0.39, 0.08, 0.89, 0.58, 0.39, 0.07, 0.08, 0.9, 0.26, 0.18,
        0.65, 0.58, 0.14, 0.46, 0.29, 0.43, 0.3, 0.5, 0.17, 0.67,
        0.01, 0.79, 0.39, 0.59, 0.54, 0.81, 0.25, 0.42, 0.22, 0.11,
        0.52, 0.9, 0.36, 0.89, 0.72, 0.03, 0.72, 0.95, 0.92, 0.37,
        0.7, 0.05, 0, 0.01, 0.62, 0.44, 0.86, 0.21, 0.69, 0.04,
        0.64, 0.27, 0.54, 0.44, 0, 0.24, 0.91, 0.04, 0.46, 0.85,
        0.44, 0.51, 0.19, 0.03, 0.93, 0.61, 0.7, 0.87, 0.55, 0.69,
        0.93, 0.69, 0.11, 0.97, 0.36, 0.21, 0.71, 0.61, 0.05, 0.8,
        0.21, 0.14, 0.87, 0.35, 0.91, 0.98, 0.65, 0.55, 0.43, 0.01,
        0.78, 0.83, 0.22, 0.8, 0.27, 0.53, 0.51, 0.99, 0.28, 0.09,
        0.39, 0.58, 0.55, 0.14, 0.31, 0.23, 0.78, 0.87, 0.61, 0.01,
        0.98, 0.98, 0.94, 0.83, 0.86, 0.02, 0.73, 0.99, 0.19, 0.44
    };

    private void Awake()
    {
        // A second instance logs an error but still replaces the stored singleton below.
        if (common != null)
        {
            Debug.LogError("instance error");
        }
        CrashReporting.Init("YOUR_CRASH_REPORTING_PROJECT_ID", string.Empty, string.Empty);
        common = this;
    }

    private void Start()
    {
        // LayerMask converts implicitly from an int; each set bit enables one layer.
        layerMask = -8388353;
        // The PhotonView is added at runtime so PhotonView.Get(common) finds one on this object
        // when the send methods issue RPCs.
        gameObject.AddComponent<PhotonView>();
        // Two sources: audio plays one-shot effects and music plays the looping track, so effects
        // never interrupt the music.
        audio = gameObject.AddComponent<AudioSource>();
        music = gameObject.AddComponent<AudioSource>();
        music.loop = true;
        music.volume = 0.5f;
        // Fills rndList; any Rnd call made before this point reads zeros.
        Array.Copy(rndTable, rndList, rndTable.Length);
    }

    /// <summary>
    /// Picks a point inside the region's footprint, treating localScale x and z as the width and
    /// depth around its position. When the yaw is near 90 or 270 degrees (|sin| above 0.9), the two
    /// extents are swapped. For example, scale (10,1,4) turned 90 degrees spans 4 on x and 10 on z.
    /// Y stays 0. It draws two Rnd values, so every client must call it in the same order to get
    /// the same point.
    /// </summary>
    public static Vector3 getRndPos(GameObject objRegion)
    {
        float sizeX = objRegion.transform.localScale.x;
        float sizeZ = objRegion.transform.localScale.z;
        // Converts yaw from degrees to radians for Mathf.Sin.
        float rotation = objRegion.transform.eulerAngles.y / 180f * 3.1415927f;
        if (Mathf.Sin(rotation) > 0.9f || Mathf.Sin(rotation) < -0.9f)
        {
            sizeX = objRegion.transform.localScale.z;
            sizeZ = objRegion.transform.localScale.x;
        }
        Vector3 pos = Vector3.zero;
        pos.x = objRegion.transform.position.x + sizeX * -0.5f + Rnd(sizeX);
        pos.z = objRegion.transform.position.z + sizeZ * -0.5f + Rnd(sizeZ);
        return pos;
    }

    /// <summary>
    /// Sets the effect source's clip without playing it; nothing happens when sound is off or the
    /// name is null or empty.
    /// </summary>
    public static void LoadSound(string file)
    {
        if (!GameUI.hasSound)
        {
            return;
        }
        if (file == null || file == string.Empty)
        {
            return;
        }
        audio.clip = (AudioClip)Resources.Load(file);
    }

    /// <summary>
    /// Loads the music clip without playing it and records the name, so a later PlayMusic of the
    /// same name is skipped only if music is already playing.
    /// </summary>
    public static void LoadMusic(string file)
    {
        if (!GameUI.hasMusic)
        {
            return;
        }
        if (file == null || file == string.Empty)
        {
            return;
        }
        oldMusicURL = file;
        music.clip = (AudioClip)Resources.Load(file);
    }

    public static void PlayMusic(string file)
    {
        if (!GameUI.hasMusic)
        {
            return;
        }
        // Same track already playing: nothing happens. Same track stopped: it is reloaded and
        // played from the start.
        if (file == null || file == string.Empty || (file == oldMusicURL && music.isPlaying))
        {
            return;
        }
        oldMusicURL = file;
        music.clip = (AudioClip)Resources.Load(file);
        music.Play();
    }

    /// <summary>
    /// Plays an effect without any frame throttle; only null names are rejected, and nothing plays
    /// if the audio source does not exist yet.
    /// </summary>
    public static void PlayForcedSound(string file)
    {
        if (!GameUI.hasSound)
        {
            return;
        }
        if (file == null)
        {
            return;
        }
        if (audio)
        {
            audio.PlayOneShot((AudioClip)Resources.Load(file));
        }
    }

    public static void PlaySound(string file)
    {
        if (!GameUI.hasSound)
        {
            return;
        }
        // Uses a 4-frame block window by default.
        PlaySound(file, 4);
    }

    public static void PlaySound(string file, int blockFrames)
    {
        if (!GameUI.hasSound)
        {
            return;
        }
        // All PlaySound calls share one window. A sound at frame 100 with blockFrames 4 blocks
        // requests until frame 104, and blocked requests are dropped, not queued.
        if (file == null || file == string.Empty || FrameCount() < blockSoundFrame)
        {
            return;
        }
        blockSoundFrame = FrameCount() + blockFrames;
        audio.PlayOneShot((AudioClip)Resources.Load(file));
    }

    public static void PlayShotSound(string file)
    {
        if (!GameUI.hasSound)
        {
            return;
        }
        if (file == null || file == string.Empty || FrameCount() < blockShotSound)
        {
            return;
        }
        // Shots get their own 2-frame window, so at most one shot sound plays every two counted
        // frames.
        blockShotSound = FrameCount() + 2;
        audio.PlayOneShot((AudioClip)Resources.Load(file));
    }

    public static void PlayDieSound(string file)
    {
        if (!GameUI.hasSound)
        {
            return;
        }
        if (file == null || file == string.Empty || FrameCount() < blockDieSound)
        {
            return;
        }
        // Death sounds use a 4-frame window independent of PlaySound.
        blockDieSound = FrameCount() + 4;
        audio.PlayOneShot((AudioClip)Resources.Load(file));
    }

    /// <summary>
    /// Builds the "p" plus Photon player ID key that objectMap, RPC sender IDs and
    /// receiveGameStatus all use for player objects.
    /// </summary>
    public static string getMyPlayerID()
    {
        return "p" + PhotonNetwork.player.ID;
    }

    /// <summary>
    /// Steps startAngle toward targetAngle by speed radians the shorter way round. Each angle is
    /// wrapped by at most one 2π add or subtract, so inputs outside about -2π to 4π stay out of
    /// range. The result is not wrapped: start 0.2 and target 6.0 give diff 5.8, above π, so it
    /// decreases and returns a negative angle, which the next call wraps.
    /// </summary>
    public static float turnTo(float startAngle, float targetAngle, float speed)
    {
        if (startAngle < 0f)
        {
            startAngle += 6.2831855f;
        }
        if (startAngle > 6.2831855f)
        {
            startAngle -= 6.2831855f;
        }
        if (targetAngle < 0f)
        {
            targetAngle += 6.2831855f;
        }
        if (targetAngle > 6.2831855f)
        {
            targetAngle -= 6.2831855f;
        }
        float diff = targetAngle - startAngle;
        // Both sides are scaled by 100, so this is the plain test |diff| < speed; within one step
        // it snaps exactly to the target.
        if (Mathf.Abs(diff * 100f) < speed * 100f)
        {
            return targetAngle;
        }
        // A diff above π, or between -π and 0, means going down is shorter. Otherwise it goes up:
        // start 6.0 and target 0.2 give diff -5.8, so the angle increases past 2π.
        if (diff > 3.1415927f || (diff < 0f && diff > -3.1415927f))
        {
            startAngle -= speed;
        }
        else
        {
            startAngle += speed;
        }
        return startAngle;
    }

    public static void setRndID(int val)
    {
        rndID = val;
    }

    public static void setRndIDMap(int val)
    {
        rndIDMap = val;
    }

    /// <summary>
    /// Map-generation draw: advances rndIDMap and scales the table value by range, truncating
    /// toward zero, so a stored 0.87 with range 10 gives 8 and results run from 0 to range-1.
    /// </summary>
    public static int RndMap(int range)
    {
        rndIDMap = (rndIDMap + 1) % 1000;
        int result = (int)(rndList[rndIDMap] * range);
        return result;
    }

    public static float RndMap(float range)
    {
        rndIDMap = (rndIDMap + 1) % 1000;
        float result = (float)(rndList[rndIDMap] * range);
        return result;
    }

    /// <summary>
    /// Uses Unity's own generator, not the shared table, so results differ per client. The int
    /// overload excludes range; the float overload can return range itself.
    /// </summary>
    public static int RndReal(int range)
    {
        return UnityEngine.Random.Range(0, range);
    }

    public static float RndReal(float range)
    {
        return UnityEngine.Random.Range(0f, range);
    }

    /// <summary>
    /// Shared deterministic draw. Clients that set the same rndID through setRndID and call in the
    /// same order get identical values.
    /// </summary>
    public static int Rnd(int range)
    {
        rndID = (rndID + 1) % 1000;
        int result = (int)(rndList[rndID] * range);
        return result;
    }

    public static float Rnd(float range)
    {
        rndID = (rndID + 1) % 1000;
        return (float)(rndList[rndID] * range);
    }

    /// <summary>
    /// Uses the object's own cursor, so each object's sequence is independent of the global one.
    /// receiveAction copies rndID so remote copies continue from the sender's index.
    /// </summary>
    public static int Rnd(int range, GameObj obj)
    {
        obj.rndID = (obj.rndID + 1) % 1000;
        int result = (int)(rndList[obj.rndID] * range);
        return result;
    }

    public static float Rnd(float range, GameObj obj)
    {
        obj.rndID = (obj.rndID + 1) % 1000;
        return (float)(rndList[obj.rndID] * range);
    }

    public static Common GetInstance()
    {
        return common;
    }

    /// <summary>
    /// Takes the horizontal length from x and z, then combines it with y, which equals the vector's
    /// magnitude.
    /// </summary>
    public static float getDist3(Vector3 vel)
    {
        float flatDist = getDist(vel.x, vel.z);
        float dist = getDist(flatDist, vel.y);
        return dist;
    }

    public static float getDist3(Vector3 pos1, Vector3 pos2)
    {
        float flatDist = getDist(pos1.x - pos2.x, pos1.z - pos2.z);
        float dist = getDist(flatDist, pos1.y - pos2.y);
        return dist;
    }

    public static float getDist(float distX, float distY)
    {
        return Mathf.Sqrt(distX * distX + distY * distY);
    }

    /// <summary>
    /// Delegates to the point overload.
    /// </summary>
    public static float getGroundHeight4(Vector3 pos, float radius)
    {
        float height = getGroundHeight(pos);
        return height;
    }

    /// <summary>
    /// Lifts the object 100 units out of the ray's path. The ray then starts 1.1 units above the
    /// object's original position, since the point overload adds 0.1, and the object is moved back
    /// before returning.
    /// </summary>
    public static float getGroundHeight(GameObject obj)
    {
        obj.transform.position += Vector3.up * 100f;
        float height = getGroundHeight(obj.transform.position + Vector3.down * 99f);
        obj.transform.position += Vector3.down * 100f;
        return height;
    }

    public static float getGroundHeight(Vector3 pos)
    {
        RaycastHit hit;
        // The ray starts 0.1 above the point, so ground exactly at pos.y is still hit, and it
        // searches 100 units down.
        Ray ray = new Ray(new Vector3(pos.x, pos.y + 0.1f, pos.z), Vector3.down);
        if (Physics.Raycast(ray, out hit, 100f))
        {
            // The hit height is the origin minus the travelled distance. A miss returns -99999,
            // which callers must treat as no ground found.
            return ray.origin.y - hit.distance;
        }
        return -99999f;
    }

    /// <summary>
    /// Returns the FixedUpdate counter, not Unity's render frame count.
    /// </summary>
    public static int FrameCount()
    {
        return frameCount;
    }

    /// <summary>
    /// Pause button handler. FixedUpdate then hides the pause button while isPaused is true.
    /// </summary>
    public void onClickPause()
    {
        GameUI.isPaused = true;
        PlayForcedSound("btnpausesound");
        GameUI.GetInstance().uiStateObj.SetActive(false);
    }

    /// <summary>
    /// Press and release handlers for on-screen buttons. They only set the GameUI touch flags,
    /// which the controller code also writes.
    /// </summary>
    public void onPressMagic()
    {
        GameUI.isTouchC = true;
    }

    public void onReleaseMagic()
    {
        GameUI.isTouchC = false;
    }

    public void onPressA()
    {
        GameUI.isTouchA = true;
    }

    public void onReleaseA()
    {
        GameUI.isTouchA = false;
    }

    public void onPressB()
    {
        GameUI.isTouchB = true;
    }

    public void onReleaseB()
    {
        GameUI.isTouchB = false;
    }

    public void Update()
    {
        // Controller input is read first; if it moved a stick this frame, touch input is ignored.
        bool usingController = controller();
        if (GameUI.isTouchControl && !usingController)
        {
            for (int t = 0; t < Input.touchCount; t++)
            {
                int joyIndex = -1;
                Touch touch = Input.GetTouch(t);
                if (touch.phase == TouchPhase.Began)
                {
                    // Only a touch starting on the left half of the screen claims joystick slot 0,
                    // centred where the finger went down; right-half touches start nothing here.
                    if (touch.position.x < Screen.width / 2)
                    {
                        joyIndex = 0;
                        GameUI.joyDist[joyIndex] = 0f;
                        GameUI.joyX[joyIndex] = GameUI.joyStartX[joyIndex] = touch.position.x;
                        GameUI.joyY[joyIndex] = GameUI.joyStartY[joyIndex] = touch.position.y;
                        GameUI.touchID[joyIndex] = touch.fingerId;
                    }
                }
                if (touch.phase == TouchPhase.Moved)
                {
                    // Moves are matched to a slot by finger ID; if both slots hold the same ID,
                    // slot 1 wins.
                    if (GameUI.touchID[0] == touch.fingerId)
                    {
                        joyIndex = 0;
                    }
                    if (GameUI.touchID[1] == touch.fingerId)
                    {
                        joyIndex = 1;
                    }
                    if (joyIndex >= 0)
                    {
                        // Atan2(dx, -dy) gives an angle whose sine is the x offset and whose
                        // negated cosine is the y offset, as used below. A drag straight right
                        // gives π/2, sin 1, cos 0.
                        GameUI.joyAngle[joyIndex] = Mathf.Atan2(touch.position.x - GameUI.joyStartX[joyIndex], GameUI.joyStartY[joyIndex] - touch.position.y);
                        float dist = getDist(touch.position.x - GameUI.joyStartX[joyIndex], touch.position.y - GameUI.joyStartY[joyIndex]);
                        // The drag is magnified five times and capped at joySize minus 20. A 30 px
                        // drag becomes 150, and with joySize 100 it is capped at 80.
                        dist *= 5f;
                        if (dist > GameUI.joySize - 20f)
                        {
                            dist = GameUI.joySize - 20f;
                        }
                        GameUI.joyDist[joyIndex] = dist;
                        GameUI.joyX[joyIndex] = GameUI.joyStartX[joyIndex] + Mathf.Sin(GameUI.joyAngle[joyIndex]) * dist;
                        GameUI.joyY[joyIndex] = GameUI.joyStartY[joyIndex] + Mathf.Cos(GameUI.joyAngle[joyIndex]) * -dist;
                    }
                }
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    if (GameUI.touchID[0] == touch.fingerId)
                    {
                        joyIndex = 0;
                    }
                    if (GameUI.touchID[1] == touch.fingerId)
                    {
                        joyIndex = 1;
                    }
                    // Slot 2 only has its finger ID cleared on release.
                    if (GameUI.touchID[2] == touch.fingerId)
                    {
                        GameUI.touchID[2] = -1;
                    }
                    if (joyIndex == 0)
                    {
                        GameUI.touchID[joyIndex] = -1;
                        // A released stick is parked at joySize+10 on both axes.
                        GameUI.joyX[joyIndex] = GameUI.joyStartX[joyIndex] = GameUI.joySize + 10f;
                        GameUI.joyY[joyIndex] = GameUI.joyStartY[joyIndex] = GameUI.joySize + 10f;
                    }
                    if (joyIndex == 1)
                    {
                        // Slot 1's release distance measures y from the top of the screen and is
                        // capped at 140. It stays in joyDist after the slot is cleared.
                        float releaseDist = getDist(touch.position.x - GameUI.joyStartX[joyIndex], Screen.height - touch.position.y - GameUI.joyStartY[joyIndex]);
                        if (releaseDist > 140f)
                        {
                            releaseDist = 140f;
                        }
                        GameUI.joyDist[joyIndex] = releaseDist;
                        GameUI.touchID[joyIndex] = -1;
                        GameUI.joyX[joyIndex] = GameUI.joyStartX[joyIndex] = GameUI.joySize + 10f;
                        GameUI.joyY[joyIndex] = GameUI.joyStartY[joyIndex] = GameUI.joySize + 10f;
                    }
                }
            }
            // Moves the joystick base and ball images to the current start and knob positions.
            if (GameUI.joyStartX[0] > 10f || GameUI.joyStartY[0] > 10f)
            {
                GameUI.GetInstance().JoyStick.transform.position = new Vector3(GameUI.joyStartX[0], GameUI.joyStartY[0]);
                GameUI.GetInstance().JoyStickBall.transform.position = new Vector3(GameUI.joyX[0], GameUI.joyY[0]);
            }
        }
        // In play states, counts living players. Solo mode counts the local player, and each room
        // player with an object in objectMap and hp above 0 adds one more.
        if (GameUI.state == GameUI.ST_READY || GameUI.state == GameUI.ST_GAME || GameUI.state == GameUI.ST_GAMEOVER || GameUI.state == GameUI.ST_STAGECLEAR)
        {
            int aliveCount = 0;
            if (!GameUI.isMulti && Player.GetMyPlayer() != null && Player.GetMyPlayer().hp > 0f)
            {
                aliveCount = 1;
            }
            for (int p = 0; p < PhotonMenu.getInstance().playerList.Count; p++)
            {
                PhotonPlayer photonPlayer = (PhotonPlayer)PhotonMenu.getInstance().playerList[p];
                string playerKey = "p" + photonPlayer.ID;
                if (MapManager.GetInstance().objectMap.ContainsKey(playerKey))
                {
                    GameObj playerObj = (GameObj)MapManager.GetInstance().objectMap[playerKey];
                    if (playerObj.hp > 0f)
                    {
                        aliveCount++;
                    }
                }
            }
            // After 60 state frames with nobody alive, only the master client or a solo game sets
            // game over. The broadcast then reaches the others, and the echo to this client is
            // ignored because the state is already game over.
            if (GameUI.stateFrame > 60 && aliveCount <= 0)
            {
                if (PhotonNetwork.player.isMasterClient || !GameUI.isMulti)
                {
                    GameUI.setState(GameUI.ST_GAMEOVER);
                    GetInstance().sendGameOver();
                }
            }
        }
        // Shows the game-over UI once, on the state's first frame. FixedUpdate stops counting
        // frames while it is visible.
        if (GameUI.state == GameUI.ST_GAMEOVER && GameUI.stateFrame == 1 && !GameUI.GetInstance().uiGameOver.GetActive())
        {
            GameUI.GetInstance().uiGameOver.SetActive(true);
        }
        if (GameUI.state == GameUI.ST_GAME)
        {
            // One-time setup on the first frame of play: drops the background object, resets the
            // room bound and white fade, starts the main music and sets the skybox for this map.
            if (GameUI.stateFrame == 1)
            {
                Destroy(GameUI.objBG);
                GameUI.currentRoomBound = null;
                GameUI.targetOpacityWhite = 0f;
                PlayMusic("bgm1");
                RenderSettings.skybox = null;
                if (GameUI.mapID == 11)
                {
                    RenderSettings.skybox = GameUI.GetInstance().skyBoxList[1];
                }
            }
            // Each Update adds a per-character charge: 0.025 fills in 40 calls, 0.004166667 in 240
            // and 0.0055555557 in 180. The value is clamped to 1.
            if (GameUI.myCharID == 1)
            {
                GameUI.chargeRatioB += 0.025f;
            }
            if (GameUI.myCharID == 2)
            {
                GameUI.chargeRatioB += 0.004166667f;
            }
            if (GameUI.myCharID == 3)
            {
                GameUI.chargeRatioB += 0.0055555557f;
            }
            if (GameUI.myCharID == 4)
            {
                GameUI.chargeRatioB += 0.025f;
            }
            if (GameUI.chargeRatioB > 1f)
            {
                GameUI.chargeRatioB = 1f;
            }
            // The second charge fills in 3000 calls and is clamped to 1.
            GameUI.chargeRatioC += 0.00033333333f;
            if (GameUI.chargeRatioC > 1f)
            {
                GameUI.chargeRatioC = 1f;
            }
            if (Input.GetMouseButton(0))
            {
                GameUI.mousePressFrame0++;
            }
            else
            {
                GameUI.mousePressFrame0 = 0;
            }
            // Scores are broadcast when the fixed-step count is 10 past a multiple of 180.
            if (FrameCount() % 180 == 10)
            {
                GetInstance().sendScore();
            }
            // Every 120 counted frames, each boss with locally dealt damage has that damage sent,
            // which resets its myDamage.
            if (GameUI.bossList.Count > 0 && FrameCount() % 120 == 1)
            {
                for (int b = 0; b < GameUI.bossList.Count; b++)
                {
                    GameObj boss = (GameObj)GameUI.bossList[b];
                    if (boss != null && boss.myDamage > 0f)
                    {
                        GetInstance().sendDamage(boss);
                    }
                }
            }
        }
    }

    public void FixedUpdate()
    {
        // Dev mode returns before frameCount advances, so frame-based timers never move.
        if (GameUI.isDEV)
        {
            return;
        }
        // While the game-over UI is visible, frameCount stops and none of the UI upkeep below
        // runs.
        if (GameUI.GetInstance() != null && GameUI.GetInstance().uiGameOver != null && GameUI.GetInstance().uiGameOver.GetActive())
        {
            return;
        }
        frameCount++;
        if (GameUI.state == GameUI.ST_DRAW || GameUI.state == GameUI.ST_GAME || GameUI.state == GameUI.ST_READY || GameUI.state == GameUI.ST_STAGECLEAR || GameUI.state == GameUI.ST_GAMEOVER)
        {
            // The status UI is kept visible during play, except in game over and draw.
            if (GameUI.state != GameUI.ST_GAMEOVER && GameUI.state != GameUI.ST_DRAW && !GameUI.GetInstance().uiStateObj.GetActive())
            {
                GameUI.GetInstance().uiStateObj.SetActive(true);
            }
            // Both coin labels, in-game and shop, are rewritten every fixed step from totalCoins.
            UnityEngine.UI.Text coinText = GameUI.GetInstance().coinTextObj.GetComponent<UnityEngine.UI.Text>();
            coinText.text = string.Empty + GameUI.totalCoins;
            coinText = GameUI.GetInstance().coinTextObjShop.GetComponent<UnityEngine.UI.Text>();
            coinText.text = string.Empty + GameUI.totalCoins;
        }
        else if (frameCount == 1)
        {
            GameUI.GetInstance().uiStateObj.SetActive(false);
        }
        // While paused, GameUI and PhotonMenu are re-enabled and the pause button is hidden.
        // Otherwise the button is shown again in every state except stage clear.
        if (GameUI.isPaused)
        {
            GameUI.GetInstance().enabled = true;
            PhotonMenu.getInstance().enabled = true;
            if (GameUI.GetInstance().btnPause.GetActive())
            {
                GameUI.GetInstance().btnPause.SetActive(false);
            }
        }
        else if (GameUI.state != GameUI.ST_STAGECLEAR && !GameUI.GetInstance().btnPause.GetActive())
        {
            GameUI.GetInstance().btnPause.SetActive(true);
        }
    }

    [RPC]
    private void receiveSpawnPlayer(string objectID, string name, int skinID)
    {
        MapManager.GetInstance().spawnPlayer(objectID, name, skinID);
    }

    /// <summary>
    /// The RPC carries the local player's ID, Photon name and GameUI.mySkinID, so each client, the
    /// sender included, spawns that player.
    /// </summary>
    public void sendSpawnPlayer(string objectID, string name)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveSpawnPlayer", PhotonTargets.All, new object[] { "p" + PhotonNetwork.player.ID, PhotonNetwork.player.name, GameUI.mySkinID });
    }

    /// <summary>
    /// Adding the key only when missing makes repeated or echoed RPCs harmless.
    /// </summary>
    [RPC]
    private void receiveShowMap(string key)
    {
        if (!GameUI.GetInstance().visibleMap.ContainsKey(key))
        {
            GameUI.GetInstance().visibleMap.Add(key, true);
        }
    }

    public void sendShowMap(string key)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveShowMap", PhotonTargets.All, new object[] { key });
    }

    /// <summary>
    /// Rejects seat numbers outside either score array before writing.
    /// </summary>
    [RPC]
    private void receiveScore(int seatID, int damage, int death)
    {
        if (seatID < 0 || seatID >= GameUI.playerDamage.Length || seatID >= GameUI.playerDeath.Length)
        {
            return;
        }
        GameUI.playerDamage[seatID] = damage;
        GameUI.playerDeath[seatID] = death;
    }

    public void sendScore()
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        // Damage is rounded up for sending, so 12.1 is sent as 13.
        view.RPC("receiveScore", PhotonTargets.All, new object[] { PhotonMenu.getInstance().mySeatID(), Mathf.CeilToInt(GameUI.myDamage), GameUI.myDeath });
    }

    /// <summary>
    /// Runs on a client joining a game. Every receipt first re-sends the local player's loadout,
    /// even when the status has already been applied. The status itself is applied once: seed, map
    /// and join frame, state GAME, visible rooms, blocked spawns, then spawnRooms, spawn point,
    /// dead objects and finally players.
    /// </summary>
    [RPC]
    private void receiveGameStatus(int mapID, int rnd, string mapStr, string deadStr, string blockSpawnStr, string playerStr, Vector3 spawnPos)
    {
        if (Player.GetMyPlayer() != null)
        {
            sendUpdatePlayer();
        }
        if (hasGameStatus)
        {
            return;
        }
        hasGameStatus = true;
        GameUI.mapID = mapID;
        setRndID(rnd);
        mapRndID = rnd;
        MapManager.joinFrame = FrameCount();
        GameUI.setState(GameUI.ST_GAME);
        string[] parts = mapStr.Split(new char[] { ',' });
        for (int i = 0; i < parts.Length; i++)
        {
            if (!GameUI.GetInstance().visibleMap.ContainsKey(parts[i]))
            {
                GameUI.GetInstance().visibleMap.Add(parts[i], true);
            }
        }
        // Blocked spawn keys are recorded before spawnRooms runs.
        parts = blockSpawnStr.Split(new char[] { ',' });
        for (int i = 0; i < parts.Length; i++)
        {
            if (!MapManager.GetInstance().blockSpawnMap.ContainsKey(parts[i]))
            {
                MapManager.GetInstance().blockSpawnMap.Add(parts[i], true);
            }
        }
        MapManager.GetInstance().spawnRooms();
        MapManager.defaultSpawnPos = MapManager.checkPointPos = spawnPos;
        // Dead keys are recorded and also removed from spawnerMap, so they are not spawned again
        // from their spawner entries.
        parts = deadStr.Split(new char[] { ',' });
        for (int i = 0; i < parts.Length; i++)
        {
            if (!MapManager.GetInstance().deadMap.ContainsKey(parts[i]))
            {
                MapManager.GetInstance().deadMap.Add(parts[i], true);
                if (MapManager.GetInstance().spawnerMap.ContainsKey(parts[i]))
                {
                    MapManager.GetInstance().spawnerMap.Remove(parts[i]);
                }
            }
        }
        parts = playerStr.Split(new char[] { ',' });
        print("receiveGameStatus " + playerStr);
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length == 0)
            {
                continue;
            }
            // Each entry reads id_nick_skin: the ID runs to the first underscore and the skin
            // follows the last one. A nickname with underscores survives, so "p3_my_name_2" gives
            // p3, my_name and 2.
            string playerID = parts[i].Split(new char[] { '_' })[0];
            string nickName = parts[i].Substring(playerID.Length + 1, parts[i].LastIndexOf('_') - playerID.Length - 1);
            int skinID = int.Parse(parts[i].Substring(parts[i].LastIndexOf('_') + 1));
            MapManager.GetInstance().spawnPlayer(playerID, nickName, skinID);
        }
        // After building the world, the joining client announces its own player to everyone.
        sendSpawnPlayer("p" + PhotonNetwork.player.ID, PhotonNetwork.player.name);
    }

    /// <summary>
    /// Builds comma lists from the visible, dead and blocked-spawn tables, in Hashtable enumeration
    /// order. Players are included only when objectMap holds their object, since a Hashtable lookup
    /// of a missing key yields null. The sender receives its own broadcast too, but hasGameStatus
    /// is already set, so it only re-sends its loadout.
    /// </summary>
    public void sendGameStatus()
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        hasGameStatus = true;
        string mapStr = string.Empty;
        foreach (DictionaryEntry entry in GameUI.GetInstance().visibleMap)
        {
            if (mapStr.Length > 0)
            {
                mapStr += ",";
            }
            mapStr += entry.Key;
        }
        string deadStr = string.Empty;
        foreach (DictionaryEntry entry in MapManager.GetInstance().deadMap)
        {
            if (deadStr.Length > 0)
            {
                deadStr += ",";
            }
            deadStr += entry.Key;
        }
        string blockSpawnStr = string.Empty;
        foreach (DictionaryEntry entry in MapManager.GetInstance().blockSpawnMap)
        {
            if (blockSpawnStr.Length > 0)
            {
                blockSpawnStr += ",";
            }
            blockSpawnStr += entry.Key;
        }
        string playerStr = string.Empty;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            string playerID = "p" + PhotonNetwork.playerList[i].ID;
            GameObj playerObj = (GameObj)MapManager.GetInstance().objectMap[playerID];
            if (playerObj != null)
            {
                if (playerStr.Length > 0)
                {
                    playerStr += ",";
                }
                playerStr = playerStr + playerID + "_" + playerObj.nickName + "_" + playerObj.skinID;
            }
        }
        print("sendGameStatus " + playerStr);
        // The spawn point is the sender's own position if it has a player, else the ground found
        // by a ray from 5 units above the origin.
        float groundHeight = getGroundHeight(Vector3.zero + Vector3.up * 5f);
        Vector3 spawnPos = new Vector3(0f, groundHeight, 0f);
        if (Player.GetMyPlayer() != null)
        {
            spawnPos = Player.GetMyPlayer().pos;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveGameStatus", PhotonTargets.All, new object[] { GameUI.mapID, mapRndID, mapStr, deadStr, blockSpawnStr, playerStr, spawnPos });
    }

    /// <summary>
    /// Both the checkpoint and the default spawn take the sent position, then the state returns to
    /// READY.
    /// </summary>
    [RPC]
    public void receiveRestartMap(Vector3 spawnPos)
    {
        MapManager.checkPointPos = MapManager.defaultSpawnPos = spawnPos;
        GameUI.setState(GameUI.ST_READY);
    }

    public void sendRestartMap()
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveRestartMap", PhotonTargets.All, new object[] { MapManager.checkPointPos });
    }

    [RPC]
    private void receiveGameOver()
    {
        if (GameUI.state == GameUI.ST_GAMEOVER)
        {
            return;
        }
        GameUI.setState(GameUI.ST_GAMEOVER);
    }

    public void sendGameOver()
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveGameOver", PhotonTargets.All, new object[0]);
    }

    [RPC]
    private void receiveStageClear()
    {
        if (GameUI.state == GameUI.ST_STAGECLEAR)
        {
            return;
        }
    }

    public void sendStageClear()
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveStageClear", PhotonTargets.All, new object[0]);
    }

    [RPC]
    private void receiveUpdatePlayer(string objectID, int weaponType, int weaponLV, int petID1, int petID2, int homingID)
    {
        // A Hashtable lookup of an unknown ID returns null, which ends the call; only objects with
        // a Character component get the loadout.
        GameObj obj = (GameObj)MapManager.GetInstance().objectMap[objectID];
        if (obj == null)
        {
            return;
        }
        Character character = obj.GetComponent<Character>();
        if (character != null)
        {
            character.updatePlayer(weaponType, weaponLV, petID1, petID2, homingID);
        }
    }

    public void sendUpdatePlayer()
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveUpdatePlayer", PhotonTargets.All, new object[] { getMyPlayerID(), GameUI.myWeaponType, GameUI.myWeaponLV, GameUI.myPetID1, GameUI.myPetID2, GameUI.myHomingID });
    }

    /// <summary>
    /// Each key ID is accepted once through blockSpawnMap. keyCount only rises: a local 3 with a
    /// received 2 stays 3.
    /// </summary>
    [RPC]
    private void receiveGotKey(string keyID, int count)
    {
        if (MapManager.GetInstance().blockSpawnMap.ContainsKey(keyID))
        {
            return;
        }
        MapManager.GetInstance().blockSpawnMap.Add(keyID, true);
        if (GameUI.keyCount < count)
        {
            GameUI.keyCount = count;
        }
    }

    public void sendGotKey(string keyID, int count)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveGotKey", PhotonTargets.All, new object[] { keyID, count });
    }

    /// <summary>
    /// Ignored if the object already exists or has no registered spawner. Otherwise the sender
    /// becomes the owner, and its player object, when found, becomes the target.
    /// </summary>
    [RPC]
    public void receiveSpawn(string senderID, string objectID)
    {
        if (MapManager.GetInstance().objectMap.ContainsKey(objectID))
        {
            return;
        }
        if (MapManager.GetInstance().spawnerMap.ContainsKey(objectID))
        {
            Debug.Log("receiveSpawn");
            GameObj spawned = MapManager.GetInstance().spawn(objectID);
            spawned.ownerID = senderID;
            GameObj sender = (GameObj)MapManager.GetInstance().objectMap[senderID];
            if (sender != null)
            {
                spawned.targetObj = sender;
            }
        }
    }

    public void sendSpawn(string objectID)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveSpawn", PhotonTargets.All, new object[] { getMyPlayerID(), objectID });
    }

    /// <summary>
    /// Starts a new map on every client: spawn points reset to the origin, the shared seed is
    /// applied, scores and 10-seat arrays are recreated, visibility and death maps are emptied, and
    /// the state goes to READY.
    /// </summary>
    [RPC]
    public void receiveChooseMap(int mapID, int rnd)
    {
        MapManager.defaultSpawnPos = MapManager.checkPointPos = Vector3.zero;
        GameUI.mapID = mapID;
        setRndID(rnd);
        mapRndID = rnd;
        MapManager.joinFrame = FrameCount();
        GameUI.myDamage = 0f;
        GameUI.myDeath = 0;
        GameUI.playerDamage = new int[10];
        GameUI.playerDeath = new int[10];
        GameUI.GetInstance().visibleMap = new Hashtable();
        GameUI.GetInstance().deathMap = new Hashtable();
        GameUI.setState(GameUI.ST_READY);
    }

    public void sendChooseMap(int mapID, int rnd)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveChooseMap", PhotonTargets.All, new object[] { mapID, rnd });
    }

    /// <summary>
    /// The sender skips its own echo. Others subtract the damage, clamp at 0, then cap hp to the
    /// sender's reported value. Local hp 50, damage 10 and sender hp 35 give 40, then 35.
    /// </summary>
    [RPC]
    private void receiveDamage(string senderID, string objectID, float damage, float hp)
    {
        if (senderID == getMyPlayerID())
        {
            return;
        }
        GameObj obj = (GameObj)MapManager.GetInstance().objectMap[objectID];
        if (obj != null)
        {
            obj.hp -= damage;
            if (obj.hp < 0f)
            {
                obj.hp = 0f;
            }
        }
        if (obj != null && obj.hp > hp)
        {
            obj.hp = hp;
        }
    }

    /// <summary>
    /// myDamage is cleared only after a successful send; while sends are blocked, damage keeps
    /// adding up and goes out later in one message.
    /// </summary>
    public void sendDamage(GameObj obj)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        if (frameCount <= blockSendFrame)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveDamage", PhotonTargets.All, new object[] { getMyPlayerID(), obj.objectID, obj.myDamage, obj.hp });
        obj.myDamage = 0f;
    }

    [RPC]
    private void receiveChat(string senderID, string msg, int seatID)
    {
        // Seat numbers outside the colour list are dropped. The delete timer moves only once it
        // has expired, so a burst of messages shares one 300-frame window.
        if (seatID < 0 || seatID >= ((ICollection)GameUI.colors).Count)
        {
            return;
        }
        ChatMsg chat = new ChatMsg();
        chat.msg = msg;
        chat.color = GameUI.colors[seatID];
        GameUI.msgList.Add(chat);
        print("receiveChat " + msg + " " + GameUI.msgList.Count);
        if (GameUI.deleteChatFrame <= FrameCount())
        {
            GameUI.deleteChatFrame = FrameCount() + 300;
        }
    }

    public void sendChat(string msg)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveChat", PhotonTargets.All, new object[] { getMyPlayerID(), msg, PhotonMenu.getInstance().mySeatID() });
    }

    /// <summary>
    /// ownerID is set before the self check, so even the sender's own echo records it. A state lock
    /// skips the update. Enemies (team 2) only lose hp, bosses excepted, and take the sent target.
    /// Other objects take the sent hp as is.
    /// </summary>
    [RPC]
    private void receiveAction(string senderID, string objectID, int state, Vector3 pos, float angle, Vector3 vel, float hp, int rndID, string targetID, int spawnID, int enemyType, int level, int maxLives)
    {
        GameObj obj = (GameObj)MapManager.GetInstance().objectMap[objectID];
        if (obj != null)
        {
            obj.ownerID = senderID;
        }
        if (senderID == getMyPlayerID())
        {
            return;
        }
        if (obj != null && obj.lockStateFrame > FrameCount())
        {
            return;
        }
        if (obj == null)
        {
            return;
        }
        obj.transform.position = pos;
        // A level change makes a Player recompute its stats.
        if (obj.level != level)
        {
            obj.level = level;
            Player player = obj.GetComponent<Player>();
            if (player != null)
            {
                player.updateStats();
            }
        }
        obj.angle = angle;
        // The angle is in radians and the object's yaw is set in degrees to match.
        obj.transform.eulerAngles = new Vector3(0f, angle * 180f / 3.1415927f, 0f);
        obj.rndID = rndID;
        obj.spawnID = spawnID;
        obj.maxLives = maxLives;
        if (obj.teamID == 2)
        {
            if (obj.hp > hp && !obj.isBoss)
            {
                obj.hp = hp;
            }
            obj.ownerID = senderID;
            if (targetID != null)
            {
                obj.targetID = targetID;
                obj.targetObj = (GameObj)MapManager.GetInstance().objectMap[targetID];
            }
        }
        else
        {
            obj.hp = hp;
        }
        obj.setState(state);
        obj.vel = vel;
    }

    public void sendAction(GameObj obj, int state)
    {
        if (!GameUI.isMulti)
        {
            return;
        }
        if (frameCount <= blockSendFrame)
        {
            return;
        }
        PhotonView view = PhotonView.Get(common);
        view.RPC("receiveAction", PhotonTargets.All, new object[] { getMyPlayerID(), obj.objectID, state, obj.transform.position, obj.angle, obj.vel, obj.hp, obj.rndID, obj.targetID, obj.spawnID, obj.enemyType, obj.level, obj.maxLives });
    }

    /// <summary>
    /// Rebuilds stick 0 from the controller each call. The knob starts at its base and moves 50 px
    /// on each axis pushed past 0.5. The result is true when either axis is nonzero, which also
    /// turns mouse control off.
    /// </summary>
    private bool controller()
    {
        bool moved = false;
        if (Rewired.ReInput.isReady && GameUI.isControllerControl)
        {
            GameUI.joyY[0] = GameUI.joyStartY[0];
            GameUI.joyX[0] = GameUI.joyStartX[0];
            float horizontal = GameUI.controllerPlayer.GetAxis("Horizontal");
            float vertical = GameUI.controllerPlayer.GetAxis("Vertical");
            float magic = GameUI.controllerPlayer.GetAxis("Magic");
            // The Magic axis must be held at 0.99 or more for 10 consecutive calls before isTouchC
            // turns on; any weaker reading resets the count.
            if (Mathf.Abs(magic) >= 0.99f)
            {
                GameUI.magicCount++;
            }
            else
            {
                GameUI.magicCount = 0f;
            }
            if (GameUI.magicCount >= 10f)
            {
                GameUI.isTouchC = true;
            }
            else
            {
                GameUI.isTouchC = false;
            }
            if (vertical > 0.5f)
            {
                GameUI.joyY[0] -= 50f;
            }
            if (vertical < -0.5f)
            {
                GameUI.joyY[0] += 50f;
            }
            if (horizontal < -0.5f)
            {
                GameUI.joyX[0] -= 50f;
            }
            if (horizontal > 0.5f)
            {
                GameUI.joyX[0] += 50f;
            }
            if (horizontal == 0f)
            {
                GameUI.joyX[0] = GameUI.joyStartX[0];
            }
            if (vertical == 0f)
            {
                GameUI.joyY[0] = GameUI.joyStartY[0];
            }
            if (horizontal != 0f || vertical != 0f)
            {
                GameUI.isMouseControl = false;
                moved = true;
            }
            if (GameUI.controllerPlayer.GetButtonDown("BtnA"))
            {
                Debug.Log("BtnA");
                GameUI.isTouchA = true;
            }
            if (GameUI.controllerPlayer.GetButtonUp("BtnA"))
            {
                Debug.Log("BtnA up");
                GameUI.isTouchA = false;
            }
            if (GameUI.controllerPlayer.GetButtonDown("BtnB"))
            {
                Debug.Log("BtnB");
                GameUI.isTouchB = true;
            }
            if (GameUI.controllerPlayer.GetButtonUp("BtnB"))
            {
                Debug.Log("BtnB up");
                GameUI.isTouchB = false;
            }
            // Button Y is read after the Magic axis, so a Y press or release in this call
            // overrides what the axis set.
            if (GameUI.controllerPlayer.GetButtonDown("BtnY"))
            {
                Debug.Log("BtnY");
                GameUI.isTouchC = true;
            }
            if (GameUI.controllerPlayer.GetButtonUp("BtnY"))
            {
                Debug.Log("BtnY up");
                GameUI.isTouchC = false;
            }
        }
        return moved;
    }

    /// <summary>
    /// Returns the seconds elapsed since the fixed UTC instant built here, as a double with a
    /// fractional part.
    /// </summary>
    public static double getUTCTime()
    {
        DateTime epoch = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        double seconds = (DateTime.UtcNow - epoch).TotalSeconds;
        return seconds;
    }

    /// <summary>
    /// Depth-first, setting the parent before its children; null objects and null children are
    /// skipped.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }
        obj.layer = newLayer;
        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
}
