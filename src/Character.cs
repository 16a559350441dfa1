/*
 * Runs a frame-counted state machine for characters. FixedUpdate increments stateFrame, applies
 * velocity through the CharacterController when one is enabled and otherwise moves the transform
 * directly, damps it and adds gravity. It then dispatches to the handler for the current state.
 * Each handler does its entry work when stateFrame is 1 and returns to defaultState once a frame
 * threshold is reached. The local player's death and magic also read and change the shared GameUI
 * statistics, and weapons, pets and effects are spawned through MapManager.
 */
using UnityEngine;

public class Character : GameObj {

	public float sentVelX, sentVelY, sentVelZ, sentRot, sentShot;
	public Vector3 sentPos;
	public Vector3 oldPos, oldPos2;
	public GameObject objCorpse;

	public string skeleton = "";

	public int animID;

	public int sendWalkTime;

	int ctrlID; 

	public Transform areaAttack;

	// Use this for initialization
	public void Start () {
		hurtState = S_HURT;
		dieState = S_DIE;
		base.Start();
		control = GetComponent<CharacterController>();
		// Lets the controller climb ledges up to one unit high.
		if(control != null) control.stepOffset = 1f;
		
		initFlash();
	}
	
	void addAttack(int duration){
		attackFrame = Common.FrameCount() + 10;
	}

	void onAnimComplete(){
		setState(defaultState);
	}
	void doDie(){
		if(stateFrame == 1){
			if(this == Player.GetMyPlayer()){
				MyCamera.getInstance().shake();
				damage = 0;
				GameUI.myDeath++;
				// The weapon level loses 3 and is clamped at 0, so level 2 becomes 0.
				GameUI.myWeaponLV -= 3;
				if(GameUI.myWeaponLV < 0) GameUI.myWeaponLV = 0;
				if(GameUI.myHomingID > 0) GameUI.myHomingID = 0;
				if(GameUI.myPetID2 > 0) GameUI.myPetID2 = 0;
				if(GameUI.myPetID1 > 0) GameUI.myPetID1 = 0;

				Common.GetInstance().sendChat(PhotonNetwork.playerName + " died");
			}

			// The effect spawns only when the ground height here is above -11 and quality is above
			// 0.
			if(Common.getGroundHeight(pos) > -11 && GameUI.qualityLevel > 0){
				GameObject fx = (GameObject)Instantiate(MapManager.GetInstance().spawnList[6], pos, Quaternion.identity);
				fx.transform.eulerAngles = transform.eulerAngles;
				fx.transform.SetParent(MapManager.rootRoom.transform);
			}
			if(objDie != null){
				objCorpse = (GameObject)Instantiate(objDie, pos, Quaternion.identity);
				if(MapManager.rootRoom){
					objCorpse.transform.SetParent(MapManager.rootRoom.transform);
				}
				objCorpse.transform.eulerAngles = transform.eulerAngles;
				
				// A player's object is kept when its corpse replaces it; any other character is
				// removed from the map.
				if(GetComponent<Player>() != null){
				}else{
					MapManager.GetInstance().removeObject(this);
				}

				Corpse co = objCorpse.GetComponent<Corpse>();
				if(co != null){
					co.objSwap = gameObject;
					co.hurtPos = hurtPos;
				}
			}
			// With no corpse object, the character itself becomes the body. It plays the fall
			// animation and its colliders and controller are switched off.
			if(objCorpse == null){
				sendWalkTime = Common.FrameCount() + 2;
				if(GetComponent<Animation>()) GetComponent<Animation>().Play(fallAnim);
				BoxCollider c = GetComponent<BoxCollider>();
				if(c != null) c.enabled = false;
				SphereCollider s = GetComponent<SphereCollider>();
				if(s != null) s.enabled = false;
				
				CapsuleCollider cap = null;
				
				if(control != null) control.enabled = false;
				Spawner1 sp0 = GetComponentInParent<Spawner1>();
				if(MapManager.rootRoom != null && sp0 != null){
					transform.SetParent(MapManager.rootRoom.transform);
				}
			}
		}
		// Invulnerability is pushed 30 frames ahead on every frame of the death state. Characters
		// not on team 1 are removed at frame 300.
		invFrame = Common.FrameCount() + 30;
		if(stateFrame == 300 && teamID != 1){
				MapManager.GetInstance().removeObject(this);
		}
	}

	void doSplash(){
		if(stateFrame == 1){
			transform.parent = MapManager.rootRoom.transform;
			MeshRenderer[] rens = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < rens.Length; i++) {
				rens[i].enabled = false;
			}
			if(GetComponent<MeshRenderer>() != null) GetComponent<MeshRenderer>().enabled = false;
			hp -= 35;
			// Team 1 survives a splash only if hp stays above zero, so 50 becomes 15 but 30 dies.
			// Every other team dies outright.
			if(hp <= 0 || teamID != 1){
				hp = 0;
				
				if(teamID == 1){
					Common.PlayForcedSound(dieSound);
				}else{
					Common.PlayDieSound(dieSound);
					MapManager.GetInstance().removeObject(this);
				}
			}else{
				Common.PlayForcedSound(hitSound);
				invFrame = Common.FrameCount() + invFrameHurt;
				// Integer division rounds invFrameHurt down to a multiple of 5, so 23 gives 5 + 20
				// = 25 flash frames. They are added only while flashFrame is 5 or less.
				int flashtime = 5 + invFrameHurt / 5 * 5;
				if(flashFrame <= 5) flashFrame += flashtime;
			}
		}
		// The character stays pinned to validPos, the last grounded position recorded in doWalk.
		// After 60 frames with hp left it is relanded if the ground is lower, shown again and
		// returned to its default state.
		transform.position = pos = validPos;
		if(stateFrame > 60 && hp > 0){
			if(Common.getGroundHeight(pos) < validPos.y - 1f){
				print("try setValid pos after splash");
				MapManager.setLandingPos(this, validPos.y);
			}
			
			MeshRenderer[] rens = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < rens.Length; i++) {
				rens[i].enabled = true;
			}
			if(GetComponent<MeshRenderer>() != null) GetComponent<MeshRenderer>().enabled = true;
			setState(defaultState);
		}
	}
	
	void doHurt(){
		if(stateFrame == 1){
			if(Player.GetMyPlayer() == this){
				MyCamera.getInstance().shake();
				GameUI.GetInstance().uiStateHurt.SetActive(true);
			}
			animID = (animID + 1)%2;
			
			
			GetComponent<Animation>().Play(skeleton + "hurt");
		}
		// The hurt overlay shown on the first frame is hidden again on frame 3 for the local
		// player.
		if(stateFrame == 3 && Player.GetMyPlayer() == this){
			GameUI.GetInstance().uiStateHurt.SetActive(false);
		}
		if(stateFrame > hurtTime){
			setState(defaultState);
		}
		
	}
	
	void doMagic(){
		if(stateFrame == 1){
			Common.PlayForcedSound("char" + GameUI.getCharName(charID) + "super");
			for(int i = Weapon.weaponList.Count - 1; i >= 0; i--){
				Weapon w = (Weapon)Weapon.weaponList[i];
				// Magic clears every listed weapon not on team 1 and leaves a half-scale effect in
				// its place.
				if(w != null && w.teamID != 1){
					GameObject simpleFX2 = (GameObject)Instantiate(MapManager.GetInstance().fxList[1], w.transform.position, Quaternion.identity);
					simpleFX2.transform.SetParent(MapManager.rootRoom.transform);
					simpleFX2.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
					
					MapManager.GetInstance().removeObject(w);
				}
			}
			
			// Character 2 spawns its super weapon on the first frame and returns to the default
			// state at once. Other characters play the magic animation and spawn it at frame 20.
			// The weapon type is 35 + charID below level 8 and 46 + charID from level 8.
			if(charID == 2){
			if(level < 8){
				GameObj spw = MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up, 35 + charID, 1);
				if(spw){
					spw.level = level;
				}
			}else{
				GameObj spw = MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up, 46 + charID, 1);
				if(spw){
					spw.level = level;
				}
			}
				setState(defaultState);
			}else{
				GetComponent<Animation>().Play(name + "magic");
			}
		}
		invFrame = Common.FrameCount() + 60;
		flashFrame = 60;
		if(stateFrame == 20){
			if(level < 8){
				GameObj spw = MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up, 35 + charID, 1);
				if(spw){
					spw.level = level;
				}
			}else{
				GameObj spw = MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up, 46 + charID, 1);
				if(spw){
					spw.level = level;
				}
			}
		}
		if(stateFrame == 30){
			setState(defaultState);
		}
	}
	
	void doWalk(){
		if(stateFrame == 1){
			if(state == S_SHOOT){
				GetComponent<Animation>().Play(skeleton + "shoot");
			}else{
				GetComponent<Animation>().Play(walkAnim);
			}
			grav = Vector3.zero;
			angle = transform.eulerAngles.y / 180f * Mathf.PI;
		}
		
		// After the first frame, near-zero horizontal speed zeroes the velocity and stops the
		// animation.
		if(Common.getDist(vel.x, vel.z) < 0.01f){
			if(stateFrame <= 1){
			}else{
				vel = Vector3.zero;
				GetComponent<Animation>().Stop();
			}
		}
		// Grounded frames store validPos, which doSplash uses to restore the character.
		bool flag = (((int)control.collisionFlags & (int)CollisionFlags.Below) != 0);
		if(flag)validPos = pos;
		
		// A bomb is a single-frame request. It switches to shooting and spawns weapon 31 + charID
		// below level 7, or 42 + charID from level 7.
		if(state == S_BOMB){
			Common.PlayForcedSound("char" + GameUI.getCharName(charID) + "mana");
			state = S_SHOOT;
			if(level < 7){
				GameObj w = MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up, 31 + charID, weaponLV);
				w.level = level;
			}else{
				GameObj w = MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up, 42 + charID, weaponLV);
				w.level = level;
			}
		}
		
		if(state == S_SHOOT){
			if(homingType > 0 && Common.FrameCount() % 60 == 1){
				// The loop runs for ang = -0.7 and 0.7, and 2.1 ends it. It spawns one homing shot
				// on each side of the facing direction once per 60 frames.
				for(float ang = -0.7f; ang < 0.8; ang += 1.4f){
					Vector3 dir = new Vector3(Mathf.Sin(angle + ang) * 1, 1, Mathf.Cos(angle + ang) * 1);
					GameObj w = MapManager.GetInstance().spawnWeapon(this, pos + dir, 8);
					w.angle = angle + ang * 0.2f;
				}
			}
			
			GetComponent<Animation>().Play(skeleton + "shoot");
			// Shots fire on frames where the count mod 120 is 30, 40 and so on up to 110. That
			// gives nine shots, then a pause that covers 0, 10 and 20.
			if(Common.FrameCount() % 10 == 0 && (Common.FrameCount() % 120) > 20){
				if(charID == 2){
					objLink.GetComponent<SpriteRenderer>().enabled = true; 
				}
				// With a "shootpos" child, shots start there, nudged 0.1 back; otherwise they
				// start one unit above the origin, nudged 0.1 forward.
				Transform trs = transform.Find("shootpos");
				Vector3 dir = new Vector3(Mathf.Sin(angle) * 1, 0, Mathf.Cos(angle) * 1);
				if(trs != null){
					MapManager.GetInstance().spawnWeapons(this, trs.position + dir * -0.1f, weaponType, weaponLV);
				}else{
					MapManager.GetInstance().spawnWeapons(this, transform.position + Vector3.up + dir * 0.1f , weaponType, weaponLV);
				}
			}
		}
	}
	
	public void updatePlayer(int newWeaponType, int newWeaponLV, int newPetType1, int newPetType2, int newHomingType){
		weaponType = newWeaponType;
		weaponLV = newWeaponLV;
		
		if(charID < 1) charID = 1;
		
		// Without a weapon level, the default weapon is 21 + (charID - 1) * 3, so character 2 gets
		// 24. Any type below 20 is raised to 20.
		if(weaponLV <= 0) weaponType = 21 + (charID - 1) * 3;
		if(weaponType < 20) weaponType = 20;
		
		petType1 = newPetType1;
		petType2 = newPetType2;
		homingType = newHomingType;
		
		// Existing pets are always destroyed first. Active pet slots are then respawned on the
		// left (-π/2) and right (π/2).
		for (int i = 0; i < 2; i++) {	
			if(objPet[i] != null){
				Destroy(objPet[i].gameObject);
				objPet[i] = null;
			}
		}
		if (petType1 > 0) {
			GameObj gm = MapManager.GetInstance().spawnWeapon(this, pos, (int)7);
			gm.angle = -Mathf.PI/2;
			objPet[0] = gm;
		}
		if (petType2 > 0) {
			GameObj gm = MapManager.GetInstance().spawnWeapon(this, pos, (int)7);
			gm.angle = Mathf.PI/2;
			objPet[1] = gm;
		}
	}

	public void FixedUpdate () {
		if(!MapManager.isReady) return;
		if(!gameObject.GetActive()) return;
		stateFrame++;
		
		if(flashFrame > 0) updateFlash();
		if(crippleFrame > 0) updateCripple();
		
		oldPos = transform.position;
		// Damping runs only while the character is moving. Gravity is added after the move, so it
		// affects the next step.
		if(vel.x != 0 || vel.y != 0 || vel.z != 0){
			if(control == null){
				transform.position += vel;
			}else{
				if(!control.enabled){
					transform.position += vel;
				}else{
					control.Move(vel);
				}
			}
			vel.x *= velDamp.x;
			vel.y *= velDamp.y;
			vel.z *= velDamp.z;
		}
		pos = transform.position;
		vel.y += grav.y;
		
		oldPos2 = oldPos;
		if(stateFrame > 0){
			if(state == S_WALKTO || state == S_SHOOT || state == S_BOMB){
				doWalk();
			}else if(state == S_DIE){
				if(Player.GetMyPlayer() == this && stateFrame == 1){
					GameUI.GetInstance().uiStateHurt.SetActive(true);
				}
				doDie();
			}else if(state == S_HURT){
				doHurt();
			}else if(state == S_SPLASH){
				doSplash();
			}else if(state == S_MAGIC){
				doMagic();
			}

			// On the first frame of any state other than hurt or death, the local player's hurt
			// overlay is cleared.
			if(state != S_HURT && state != S_DIE){
				if(stateFrame == 1 && Player.GetMyPlayer() == this){
					GameUI.GetInstance().uiStateHurt.SetActive(false);
				}
			}
		}
	}
}
