/*
 * Drives the game over screen through two static states: state1 picks the coin or reward offer,
 * and state2 picks between watching an ad and continuing. Each frame Update fills any NULL state,
 * runs the matching handler and shows the ui panels by index to match. The click handlers open the
 * daily reward and free gift panels. The last reward and gift times are kept in static fields and
 * saved to PlayerPrefs, and isDailyReward and isFreeGift compare them with Common.getUTCTime.
 * Awake stores the instance that getInstance returns to other scripts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Advertisements;

public class uiGameOver : MonoBehaviour
{
	public enum ST1
	{
		NULL,
		BUYCOIN,
		TRYCHAR,
		DAILYREWARD,
	}

	public enum ST2
	{
		NULL,
		CONTINUE,
		EARN
	}

	public GameObject[] ui;
	public GameObject continueTry;
	public GameObject continueTryTxt;
	public static int lastDailyRewardTime = 0;
	public static int lastFreeGiftTime = 0;

	/// <summary>
	/// 1 * 24 * 60 * 60 is 86400 and 4 * 60 * 60 is 14400, in the units Common.getUTCTime returns.
	/// </summary>
	private float lastDailyRewardTimeInterval = 1 * 24 * 60 * 60;
	private float lastFreeGiftTimeInterval = 4 * 60 * 60;

	public static ST1 state1 = ST1.NULL;
	public static ST2 state2 = ST2.NULL;

	private static uiGameOver instance;

	void Awake ()
	{
		instance = this;
	}

	public static uiGameOver getInstance ()
	{
		return instance;
	}

	void Start ()
	{
		ui [9].SetActive (false);
		loadRecord ();
	}

	public void setState1 (ST1 state)
	{
		state1 = state;
	}

	public void setState2 (ST2 state)
	{
		state2 = state;
	}

	void Update ()
	{
		Debug.Log ("Gameover screen update");
		((Text)ui [18].GetComponent<Text> ()).text = "" + GameUI.totalCoins;

		if (state1 == ST1.NULL) {
			if (isDailyReward ()) {
				state1 = ST1.DAILYREWARD;
			} else {
				// When no daily reward is due, state1 stays NULL while totalCoins is below
				// continueCoinsCost, so this check reruns every frame until the player can afford
				// it.
				if (GameUI.totalCoins < GameUI.continueCoinsCost) {
					state1 = ST1.NULL;
				} else {
					state1 = ST1.BUYCOIN;
				}
			}
		}

		if (state2 == ST2.NULL) {
			if (Advertisement.IsReady ()) {
				state2 = ST2.EARN;
			} else {
				state2 = ST2.CONTINUE;
			}
		}

		if (state1 == ST1.TRYCHAR) {
			doTryChar ();
		}
		if (state2 == ST2.EARN) {
			doEarnCoin ();
		}

		if (state1 == ST1.BUYCOIN) {
			doBuyCoins ();
		}
		if (state2 == ST2.CONTINUE) {
			doContinue ();
		}
		if (state1 == ST1.DAILYREWARD) {
			doDailyReward ();
		}

		ui [1].SetActive (state2 == ST2.CONTINUE);
		ui [2].SetActive (false);
		ui [3].SetActive (state1 == ST1.DAILYREWARD);

		ui [4].SetActive (state2 == ST2.EARN);
		ui [5].SetActive (state1 == ST1.TRYCHAR);
		ui [6].SetActive (true);
		ui [8].SetActive (state1 == ST1.BUYCOIN);
	
	}

	private void doTryChar ()
	{
	}

	private void doContinue ()
	{
		if (GameUI.getLivesCount () <= 0) {
			ui [10].GetComponent<Text> ().text = "No Lifes";
		} else {
			ui [10].GetComponent<Text> ().text = "CONTINUE !";
		}
	}

	private void doBuyCoins ()
	{
	}

	private void doFreeGift ()
	{
	}

	public void onCLickFreeGift ()
	{
		state1 = ST1.NULL;
		ui [13].GetComponent<uiFreeGift> ().isRemove = false;
		ui [13].GetComponent<uiFreeGift> ().Init ();
		ui [13].SetActive (true);

		ui [14].SetActive (false);
		ui [15].SetActive (false);
		ui [16].SetActive (false);
	}

	private	void doEarnCoin ()
	{
		
		if (Advertisement.IsReady ()) {
			ui [4].SetActive (true);
			ui [8].SetActive (false);
			ui [1].SetActive (false);
		} else {
			setState1 (ST1.BUYCOIN);
		}

	}

	private void doDailyReward ()
	{
	}

	public void checkState ()
	{
		bool test = false;

		// Walks every (ST1, ST2) pair in declaration order and moves to the pair after the current
		// one; for example BUYCOIN with EARN becomes TRYCHAR with NULL. If the current pair is
		// DAILYREWARD with EARN, the last pair, both states reset to NULL.
		foreach (ST1 st1 in Enum.GetValues(typeof(ST1)))
		{
			foreach (ST2 st2 in Enum.GetValues(typeof(ST2)))
			{
				if (st1 == state1 && st2 == state2)
				{
					test = true;
				} else {
					if (test) {
						setState1 (st1);
						setState2 (st2);
						Debug.Log ("state1: "+state1.ToString()+" state2: "+state2.ToString ());
						return;
					}
				}
			}
		}
		setState1 (ST1.NULL);
		setState2 (ST2.NULL);
		Debug.Log ("Tested ALL State");
	}

	
	
	public void setCoins (int coins)
	{
	}
	
	public void resetRecord ()
	{
		
	}
	
	public void loadRecord ()
	{
				
		// GetInt returns 0 for a missing key, so on a first run both times are 0 and the time
		// checks pass.
		lastDailyRewardTime = PlayerPrefs.GetInt ("lastDailyRewardTime");
		lastFreeGiftTime = PlayerPrefs.GetInt ("lastFreeGiftTime");
		
	}
	
	public void saveRecord ()
	{

		PlayerPrefs.SetInt ("lastDailyRewardTime", uiGameOver.lastDailyRewardTime);
		PlayerPrefs.SetInt ("lastFreeGiftTime", uiGameOver.lastFreeGiftTime);

		PlayerPrefs.Save ();
	}

	public bool isDailyReward ()
	{
		bool re = Common.getUTCTime () - lastDailyRewardTime >= lastDailyRewardTimeInterval;
		Debug.LogWarning ("isDailyReward: " + re);
		return re;
	}

	public bool isFreeGift ()
	{
		double delta = (Common.getUTCTime () - lastFreeGiftTime);
		bool re = delta >= lastFreeGiftTimeInterval;
		Debug.LogWarning ("isFreeGift: " + re);
		return re;
	}

	public void onCLickDailyReward ()
	{
		state1 = ST1.NULL;
		// The new time is only written to PlayerPrefs when closeDailyReward calls saveRecord.
		lastDailyRewardTime = (int)Common.getUTCTime ();
		ui [17].GetComponent<uiDailyReward> ().isRemove = false;
		ui [17].SetActive (true);
		Common.PlaySound ("collectMany");
	}

	public void closeDailyReward ()
	{
		ui [17].GetComponent<uiDailyReward> ().isRemove = true;
		ui [17].SetActive (false);
		lastDailyRewardTime = (int)Common.getUTCTime ();
		instance.saveRecord ();
		int coins = 50;
		GameUI.totalCoins +=  coins;
		GameUI.GetInstance ().saveRecord ();
	}

}
