using UnityEngine;

/// <summary>
/// The blast a weapon leaves where it hits: it deals the damage Weapon.IsHit gave it through
/// GameObj.OnTriggerEnter for a short life, then removes itself.
/// </summary>
public class FX : GameObj {

	void OnEnable () {
		stateFrame = 0;
	}

	void FixedUpdate () {
		stateFrame++;
		if(stateFrame == 20){
			TrashMan.despawn(gameObject);
		}
	}
}
