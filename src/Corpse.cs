using UnityEngine;
using System.Collections;

/// <summary>
/// A dead body left in place of a character (objSwap), hit from hurtPos. Every corpse of the
/// map is kept in corpseList, which MapManager empties with the rooms.
/// </summary>
public class Corpse : MonoBehaviour {

	public static ArrayList corpseList = new ArrayList();

	public GameObject objSwap;
	public Vector3 hurtPos;

	// Use this for initialization
	void Start () {
		corpseList.Add(this);
	}
}
