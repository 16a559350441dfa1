/*
 * Plays the free gift crate opening and awards its coins. Init resets the crate and collect
 * button. openCrate records the gift time through uiGameOver when an instance exists, hides the
 * button and starts doOpenCrate. That coroutine breaks the crate, adds 50 to 59 coins to GameUI's
 * total and saves, launches coin pickups across the screen, and after three seconds sets isRemove.
 * FixedUpdate turns that flag into visibility: this object shows while isRemove is false, and the
 * game over, common and state objects show once it is true.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class uiFreeGift : MonoBehaviour
{

	public GameObject collectBtn;
	public GameObject uiGameOverObj;

	public GameObject woodbreakPrefab, woodbreak, crate, common, uiState;

	public Camera camera;

	public bool isRemove;

	ArrayList coins = new ArrayList ();
	AudioSource audio;

	void Start ()
	{
		audio = GetComponent<AudioSource> ();
	
	}

	public void Init ()
	{
		this.coins.Clear ();
		crate.SetActive (true);
		collectBtn.SetActive (true);
	}

	void FixedUpdate ()
	{
		// Once isRemove is true this object deactivates itself, so FixedUpdate stops running until
		// something reactivates it.
		this.gameObject.SetActive (!this.isRemove);
		common.SetActive (this.isRemove);
		uiState.SetActive (this.isRemove);
		uiGameOverObj.SetActive (this.isRemove);
	}

	public void openCrate ()
	{
		if (uiGameOver.getInstance () != null) {
			uiGameOver.lastFreeGiftTime = (int)Common.getUTCTime ();
			uiGameOver.getInstance ().saveRecord ();
		}
		collectBtn.SetActive (false);
		StartCoroutine (doOpenCrate ());
	}


	IEnumerator doOpenCrate ()
	{
		Common.PlayForcedSound ("pickupexplosion");
		crate.SetActive (false);
		if (woodbreakPrefab) {
			woodbreak = Instantiate (this.woodbreakPrefab);
			woodbreak.SetActive (true);
			for (int i = 0; i < woodbreak.transform.childCount; i++) {
				woodbreak.transform.GetChild (i).GetComponent<Rigidbody> ().AddExplosionForce (1100, Vector3.zero, 1000, 300f);
			}
		}



		// Random.Range with int arguments excludes the upper bound, so the gift is 50 to 59 coins.
		int coin = Random.Range (50, 60);
		GameUI.totalCoins += coin;
		GameUI.GetInstance ().saveRecord ();

		if (coin > 0) {
			for (int k = 0; k < coin; k++) {
				if (k >= GameUI.MaxCoinIndex)
					break;
				GameObject go = GameUI.GetInstance ().getCoin ();
				if (go == null)
					continue;
				go.GetComponent<SphereCollider>().enabled = false;
				Common.SetLayerRecursively(go, LayerMask.NameToLayer("UI"));

				Vector3 screenPositionRand = camera.ScreenToWorldPoint (new Vector3 (Random.Range (0, Screen.width),
			                                             Random.Range (0, Screen.height), Camera.main.transform.position.z));

				Pickup pickup = go.GetComponent<Pickup> ();
				pickup.spin = Vector3.right * Time.deltaTime * Random.Range (-200f, 200f) + Vector3.back * Time.deltaTime * Random.Range (-200f, 200f);
				pickup.vel = screenPositionRand * 0.03f;
				pickup.isFreeCoinUI = true;
				pickup.Start ();
				go.transform.position = Vector3.zero;
				go.SetActive (true);
				this.coins.Add (pickup);
			}
			coin = 0;
		}
		audio.Play ();

		yield return new WaitForSeconds(3);
		isRemove = true;
	}
}
