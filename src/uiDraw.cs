/*
 * Runs a coin-paid draw that unlocks a random character that is still locked. Each frame Update
 * rebuilds the list of locked character indexes from GameUI's unlock flags and MapManager's
 * character list. It enables the draw button only when something is left to unlock, the player has
 * at least cost coins and no draw is running. spawn starts doSpawn, which plays the spawner
 * animation and effect, then picks and saves the unlock. It shows the character model for three
 * seconds, then passes its index to GameUI and switches to the select state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class uiDraw : MonoBehaviour
{

	public GameObject spawner;
	public GameObject drawButton;
	public GameObject spawnEffect;

	public int unlockedCount;
	public bool canDraw;
	public static int cost = 500;

	ArrayList canDrawCharList = new ArrayList();
	GameObject effect;
	bool loading;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		unlockedCount = 0;
		canDrawCharList.Clear ();
		for (int i = 0; i < MapManager.GetInstance().charList.Length; ++i) {
			// unlockedChars is read one slot ahead of the charList index: character i's flag sits
			// at i + 1, so canDrawCharList holds charList indexes, not flag indexes.
			if (GameUI.GetInstance ().unlockedChars [i + 1]) {
				unlockedCount++;
			} else {
				canDrawCharList.Add (i);
			}
		}
		if (unlockedCount >= MapManager.GetInstance ().charList.Length) {
			canDraw = false;
		} else {
			canDraw = true;
		}
		drawButton.transform.FindChild ("Text").GetComponent<Text> ().text = "" + cost + "  ";
		drawButton.GetComponent<Button> ().interactable = canDraw;
		if (canDraw) {
			drawButton.GetComponent<Button> ().interactable = cost <= GameUI.totalCoins;
		}
		// loading stays true for the whole doSpawn coroutine, so this overrides the earlier checks
		// and blocks a second draw while one is playing.
		if (loading) {
			drawButton.GetComponent<Button> ().interactable = false;
		}
	}

	IEnumerator doSpawn ()
	{
		loading = true;
		spawner.GetComponent<Animation> ().GetClip ("spawner1hurt").wrapMode = WrapMode.Once;
		spawner.GetComponent<Animation> ().Play ("spawner1hurt");
		yield return new WaitForSeconds(0.5f);
		spawner.GetComponent<Animation> ().Stop ();
		effect = Instantiate (spawnEffect);
		ParticleScaler.Scale (effect.GetComponent<ParticleSystem> (), 100);
		effect.transform.parent = spawner.transform;
		effect.transform.localPosition = new Vector3 (-0.18f, 1.721f, 2.11f);
		yield return new WaitForSeconds(1f);

		int i = (int)canDrawCharList [Random.Range(0, canDrawCharList.Count)];

		GameUI.GetInstance ().unlockedChars [i + 1] = true;
		GameUI.totalCoins -= cost;
		GameUI.GetInstance ().saveRecord ();

		GameObject charSelectObj = (GameObject)Instantiate (MapManager.GetInstance().charList[i], spawner.transform.position + spawner.transform.forward, Quaternion.Euler (0, 0, 0));
		Player player = charSelectObj.GetComponent<Player> ();
		player.enabled = false;
		charSelectObj.transform.parent = spawner.transform;
		charSelectObj.transform.localScale = Vector3.one;
		charSelectObj.transform.localPosition = new Vector3 (0f, 0.5f, 2.64f);
		charSelectObj.transform.localRotation = Quaternion.Euler (345f, 4f, 356f);
	
		yield return new WaitForSeconds(3f);
		Destroy (effect);
		Destroy (charSelectObj);
		spawner.GetComponent<Animation> ().Play ("spawner1die");

		GameUI.scrollX = i;
		loading = false;
		GameUI.setState (GameUI.ST_SELECT);
	}

	public void spawn ()
	{
		StartCoroutine (doSpawn ());
	}
}
