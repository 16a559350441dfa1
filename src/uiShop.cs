using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop panel; the balance and doubler offer are refreshed every frame.
/// </summary>
public class uiShop : MonoBehaviour
{
	public GameObject [] ui;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The doubler offer is hidden once it is owned.
		ui [0].SetActive (!GameUI.isCoinDoubler);
		ui [1].GetComponent<Text> ().text = "" + GameUI.totalCoins;
	}
}
