/*
 * Shows a cross-promotion panel by downloading a JSON list, picking one entry with a non-empty
 * url_and at random, and loading that entry's images onto the button objects. Clicking opens the
 * chosen entry's store address. While the static isAds flag is set, the close button stays
 * disabled behind a countdown. Closing the panel then reports back to GameUI and clears the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;
using k;

public class uiCrossPromote : MonoBehaviour {
	public static bool isAds = false;

    private float startTime = -1.0f;

    string URL = "http://cdn.example/crossPromotion/index.json";
    JSONArray availableApps = new JSONArray();

    string storeURL = "https://play.google.com/store/apps/details?id=com.example.game";

    public GameObject[] button;
    public Button closeButton;
    public int secondsToClose = 15;
    private Text closeButtonTxt;

    private int loadedImageCount;
    private int imageCount;
    private bool isLoaded;

    void Awake()
    {
        // Cross promotion
        if (!isLoaded)
        {
            // Starts the list download and caches the close button's child Text, because Update
            // writes the countdown into it.
            StartCoroutine(LoadJSON(URL));
            closeButtonTxt = closeButton.GetComponentInChildren<Text>(); // timer on close button
        }
    }

    IEnumerator LoadJSON(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null)
        {
            JSONNode root = JSON.Parse(www.text);
            int version = root["version"].AsInt;
            JSONNode data = root["data"];

            for (int i = 0; i < data.Count; i++)
            {
                JSONNode appData = data[i];
                // Entries without a url_and value are skipped, so only entries with a store
                // address can be picked later.
                if (appData["url_and"].Value == string.Empty) continue;
                availableApps.Add(appData);
            }

            Debug.Log(availableApps.ToString());
            StartCoroutine(LoadAppDetails());
        }
        else
        {
            Debug.Log("ERROR: " + www.error);
        }
        www.Dispose();
    }

    IEnumerator LoadAppDetails()
    {
        if (availableApps.Count == 0) yield break;
        JSONNode appData = availableApps[Random.Range(0, availableApps.Count)];

        storeURL = appData["url_and"].Value;

        // Loads at most one image per button, and any extra images in the entry are ignored.
        imageCount = Mathf.Min(appData["images"].Count, button.Length);
        for (int i = 0; i < imageCount; i++)
            StartCoroutine(LoadImage(appData["images"][i].Value));

    }

    IEnumerator LoadImage(string url)
    {
        if (loadedImageCount >= button.Length)
            yield break;

        WWW www = new WWW(url);
        yield return www;

        if (!www.isDone) yield return null;

        // Checks the count again after the wait, because other downloads may have filled every
        // button in the meantime.
        if (loadedImageCount >= button.Length)
        {
            www.Dispose();
            yield break;
        }

        // Buttons are filled in the order the downloads finish, not in the order of the images
        // list.
        Image image = button[loadedImageCount].GetComponent<Image>();
        loadedImageCount++;

        Rect rec = new Rect(0, 0, www.texture.width, www.texture.height);
        image.overrideSprite = Sprite.Create(www.texture, rec, new Vector2(0, 0), 1);

        www.Dispose();
        www = null;

        Debug.Log("LoadImage Done");

        // isLoaded becomes true once as many images have arrived as LoadAppDetails asked for.
        if (loadedImageCount >= imageCount)
            isLoaded = true;
    }

    public void click()
    {
        Application.OpenURL(storeURL);
    }

    public void close()
    { 
        // Resetting startTime makes the countdown start again the next time the panel is active.
        startTime = -1.0f;
        gameObject.SetActive(false);

        if (isAds)
        {
            GameUI.GetInstance().finlishedAds();
            isAds = false;
        }

    }

    void Update()
    {
        if (isAds)
        {
            if (startTime == -1.0f && gameObject.GetActive())
                startTime = Time.time;

            float timer = Time.time - startTime;
            if (timer < secondsToClose)
            {
                closeButton.interactable = false;
                // Shows the seconds left rounded to a whole number, so with 15 seconds and 3.4
                // elapsed, 11.6 shows as 12.
                closeButtonTxt.text = string.Empty + (secondsToClose - timer).ToString("f0");
            }
            else
            {
                closeButton.interactable = true;
                closeButtonTxt.text = "X";
            }
        }
    }
}
