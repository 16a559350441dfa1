using UnityEngine;

/// <summary>
/// Holds one chat line's text and colour.
/// </summary>
public class ChatMsg : MonoBehaviour {

	public string msg;
	public Color color = Color.white;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
