/*
 * Moves the player with this platform by parenting the player to it inside the trigger, and on
 * exit hands the player to the platform's parent.
 */
using UnityEngine;

public class AttachPlatform : MonoBehaviour {

	void OnTriggerEnter(Collider col){
		Player player = col.gameObject.GetComponent<Player>();
		if(player){
			player.transform.parent = transform;
		}
	}

	void OnTriggerExit(Collider col){
		Player player = col.gameObject.GetComponent<Player>();
		if(player){
			if(player.transform.parent == transform){
				player.transform.parent = transform.parent;
			}
		}
	}
}
