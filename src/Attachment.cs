/*
 * Makes an effectively invulnerable GameObj that copies its starting parent's team and damage,
 * then follows that parent's position and rotation.
 */
using UnityEngine;

public class Attachment : GameObj {

	Transform attachObj;
	GameObj parentObj;
	// Use this for initialization
	void Start () {
		attachObj = transform.parent;
		parentObj = attachObj.GetComponent<GameObj>();
		teamID = parentObj.teamID;
		damage = baseDamage = parentObj.baseDamage;
		// The original parent is read before this line, which moves the object under the room
		// root. Tick deletes it once that parent is gone.
		transform.parent = MapManager.rootRoom.transform;

		hp = 999999;
		invFrame = Common.FrameCount() + 99999;
		hurtState = dieState = 0;
		InvokeRepeating("Tick", 0.02f, 0.02f);
	}
	
	void Tick () {
		if(attachObj == null){
			Destroy(gameObject);
			print(Common.FrameCount() + " destroyed attachObj");
		}else{
			transform.position = attachObj.position;
			transform.eulerAngles = attachObj.eulerAngles;
		}
	}
}
