/*
 * On each physics step, copies GameUI.totalCoins into the coin text and keeps this object active
 * only while isRemove is false.
 */
using UnityEngine;
using UnityEngine.UI;

public class uiDailyReward : MonoBehaviour {

    public GameObject collectBtn;
    public GameObject uiCoinsText;
    public GameObject uiGameOverObj;
    public GameObject coins;
    public GameObject common;
    public GameObject uiState;
    public GameObject rewards;
    public Camera camera;


    private AudioSource audio;

    public bool isRemove;
    // Use this for initialization
    void Start () {
        audio = GetComponent<AudioSource>();
    }

    private void FixedUpdate()
    {
        // Looks up the Text component again on every fixed step instead of caching it.
        uiCoinsText.GetComponent<Text>().text = string.Empty + GameUI.totalCoins;
        gameObject.SetActive(!isRemove);
    }
}
