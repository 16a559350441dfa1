using UnityEngine;

/// <summary>
/// The in-game HUD: ui[0] is the level-up text (a Text with its Animation), ui[1] the skill icon
/// (an Image).
/// </summary>
public class uiState : MonoBehaviour {

	public GameObject[] ui;
}
