/*
 * Fills the end-of-stage UI every frame from GameUI's static counters, showing elapsed time, keys,
 * kills, coins and a computed score, and turns three star objects on or off by the keys collected.
 * Start caches the Text components that Update writes to, so each referenced object must carry a
 * Text. The time, kills, coins and score fields are static, so they are shared by every instance;
 * coins is read here but never set here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Display stage info when game is over (kill count, time elapsed, kill)
/// </summary>
public class stageClear : MonoBehaviour
{
    public static float time;
    public static int kills;
    public static float coins;
    public GameObject timeObj;
    public GameObject killObj;
    public GameObject coinsObj;
    public GameObject scoreObj;
    public GameObject keysObj;
    public GameObject[] starsObj;
    private Text timeTxt;
    private Text killTxt;
    private Text coinsTxt;
    private Text scoreTxt;
    private Text keyTxt;
    private static float score;
    // Use this for initialization

    private void Start()
    {
        timeTxt = timeObj.GetComponent<Text>();
        killTxt = killObj.GetComponent<Text>();
        coinsTxt = coinsObj.GetComponent<Text>();
        scoreTxt = scoreObj.GetComponent<Text>();
        keyTxt = keysObj.GetComponent<Text>();

    }

    // Update is called once per frame
    private void Update()
    {
        time = GameUI.endTime - GameUI.startTime;


        // Time is treated as milliseconds; for example, 90500 gives "01'30", and an hour or more
        // switches to the h:m:s form.
        TimeSpan ts = TimeSpan.FromMilliseconds(time);
        if (ts.Hours > 0)
        {
            timeTxt.text = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
        }
        else
        {
            timeTxt.text = string.Format("{0:D2}'{1:D2}", ts.Minutes, ts.Seconds, ts.Milliseconds);
        }
        keyTxt.text = GameUI.keyCount + "/" + GameUI.keyCountTotalInMap;
        kills = GameUI.enermyKills;
        killTxt.text = kills.ToString();
        coinsTxt.text = string.Empty + coins;
        score = getScore();
        scoreTxt.text = score.ToString("f0");
        starsObj[0].SetActive(GameUI.keyCount >= 1);
        // Integer division: with 5 keys in the map, 5 / 2 = 2 keys light the second star.
        starsObj[1].SetActive(GameUI.keyCount >= (GameUI.keyCountTotalInMap / 2));
        starsObj[2].SetActive(GameUI.keyCount == GameUI.keyCountTotalInMap);
    }

    /// <summary>
    /// Adds 100 per kill, a bonus of (600000 - time) / 100 when under ten minutes, and the coins; 3
    /// kills, 90000 ms and 20 coins give 300 + 5100 + 20 = 5420.
    /// </summary>
    private float getScore()
    {
        int delatTime = 600000;
        score = 0;
        score += kills * 100;
        if (delatTime > time)
        {
            float diff = delatTime - time;
            score += diff / 100;
        }

        score += coins;

        return score;
    }

}
