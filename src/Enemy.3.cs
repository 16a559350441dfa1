/*
 * Per-frame behaviour routines for several enemy and turret kinds, each called with the shared
 * state, stateFrame, targetObj and motion fields, and each writing vel, angle or targetPos plus
 * the model's yaw. Most routines open with a range check on horizontal distance to targetObj that
 * zeroes velocity and returns. Most of them also reset stateFrame there, so their frame-1 setup
 * and modulo timers start over when the target comes back. Several routines periodically make the
 * local client the owner when its player is the target, and only the owner calls sendAction.
 * Attacks and minions are created through MapManager.spawnWeapon and spawnEnemy, and the Rat King
 * alternates two 1200-frame phases timed by phaseFrame.
 */
using UnityEngine;

public partial class Enemy : Character {
	/// <summary>
	/// Wallace stays hidden in its intro state until the target is within 8 units in 3D, then leaps
	/// into view (AIATTACK1), returns to defaultState on landing and wanders near the target.
	/// </summary>
	private void doEnemyWallace()
	{
		// The intro branch comes before the range check, so the hiding and the 8-unit test run
		// even when the target is absent or beyond 18 units; that is why targetObj is null-checked
		// here.
		if (state == ENEMYWALLACE+AIINTRO) {
		
			if (stateFrame == 1) {
				MeshRenderer[] list = GetComponentsInChildren<MeshRenderer>();
				for (int n = 0; n<list.Length; n++) {
					list[n].enabled = false;
				}
			}
			
			if (targetObj != null && Common.getDist3(pos,targetObj.pos)<8) {
				setState(ENEMYWALLACE+AIATTACK1);
				sendAction();
			}
		}
		// Distance is measured on the XZ plane only, so height differences never count toward the
		// 18-unit limit.
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18) {
			stateFrame = 0;
			vel = Vector3.zero;
			return;
		}
		
		
		if (state == ENEMYWALLACE+AIATTACK1) {
			if (stateFrame == 1) {
				MeshRenderer[] list = GetComponentsInChildren<MeshRenderer>();
				for (int n = 0; n<list.Length; n++) {
					list[n].enabled = true;
				}
				
				GetComponent<Animation>().Play(skeleton+"jump");
				
				// Launch values for the jump: upward speed 0.3 with a gravity of -0.03 set in
				// grav.
				vel.y = 0.3f;
				grav.y = -0.03f;
			}
			
			// collisionFlags comes from the CharacterController in control; the Below bit means it
			// touched ground on its last move.
			bool hitGround = ((control.collisionFlags & CollisionFlags.Below)!=0);
			// Waiting past frame 10 keeps a ground contact from the first frames after takeoff
			// from ending the jump at once.
			if (stateFrame>10 && hitGround) {
				setState(defaultState);
			}
		}
		
		if (state == ENEMYWALLACE) {
			// Runs on frames 1, 61, 121 and so on, so ownership is claimed and synced once a
			// second at 60 frames per tick rate.
			if (stateFrame%60 == 1) {
			
				if (targetObj==Player.GetMyPlayer()) {
					ownerID = Common.getMyPlayerID();
				}
				
				if (ownerID == Common.getMyPlayerID()) {			
					sendAction();
				}
			}
		
			GetComponent<Animation>().Play(walkAnim);
			
			if (stateFrame%10 == 0) {
				// Every 10 frames the ground height is sampled 1.3 units ahead toward the target,
				// starting 10 units up. If that ground is more than 0.5 above the feet, the path
				// counts as blocked and the state switches to S_AROUNDWALL.
				float a = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				
				Vector3 v = new Vector3(Mathf.Sin(a)*1.3f,10,Mathf.Cos(a)*1.3f);
				if (Common.getGroundHeight(pos+v) > pos.y+0.5f) {
					setState(S_AROUNDWALL);
					return;
				}
			}
			
			if (stateFrame%30 == 1) {
				angle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				// Heading is the bearing to the target plus -1.6+Rnd(3.2), which spans -1.6 to
				// +1.6 radians when Rnd returns 0 to 3.2. The walk therefore strays up to about 92
				// degrees either side.
				angle += -1.6f+Common.Rnd(3.2f,this);
				velDamp = new Vector3(1,1,1);
				
				vel.x = Mathf.Sin(angle)*walkSpeed;
				vel.z = Mathf.Cos(angle)*walkSpeed;
				vel.y = -0.1f;
				
				// The model is turned to face the target exactly, while the motion uses the
				// randomised angle; the radians are converted to degrees for eulerAngles.
				float ang2 = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				transform.eulerAngles = new Vector3(0,ang2/Mathf.PI*180,0);
			}
		}
	}
	
	
	/// <summary>
	/// Bat1 re-aims every 20 frames and hovers in a height band just above the target.
	/// </summary>
	private void doEnemyBat1() {
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18) {
			stateFrame = 0;
			vel = Vector3.zero;
			return;
		}
		
		if (stateFrame%20 == 1) {
			GetComponent<Animation>().Play(skeleton+"walk");
			
			targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			// A quarter of the time turnTo gets a step of -0.9 instead of 0.7, so the bat does not
			// always close in on its target.
			if (Common.Rnd(100,this)<25) {
				angle = Common.turnTo(angle,targetAngle,-0.9f);
			} else {
				angle = Common.turnTo(angle,targetAngle,0.7f);
			}
			
			vel.x = Mathf.Sin(angle)*walkSpeed;
			vel.z = Mathf.Cos(angle)*walkSpeed;
			
			transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
		}
		
		// Vertical speed is zero while pos.y lies between target y+1 and y+1.5, and is ±0.02
		// outside that band to climb or sink back into it.
		vel.y = 0.0f;
		if (pos.y<targetObj.pos.y+1.0f)
			vel.y = 0.02f;
		if (pos.y>targetObj.pos.y+1.5f)
			vel.y = -0.02f;
	}
	
	/// <summary>
	/// Classic turret with a 12-unit range and a 120-frame cycle. For the first 40 frames it turns
	/// toward a bearing snapped to 45-degree steps, it locks on at frame 40, and then it fires.
	/// </summary>
	private void doTurretClassic1()
	{
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>12) {
			
			vel = Vector3.zero;
			stateFrame = 0;
			return;
		}
		
		int f = 120;
		if (stateFrame%10 == 1) {
			targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			float w = Mathf.PI/4;
			// Snap example: a bearing of 1.0 rad divided by π/4 gives 1.27, which rounds to 1, so
			// the turret aims at π/4, which is 45 degrees.
			targetAngle = Mathf.RoundToInt(targetAngle/w)*w;
		}
		
		if (stateFrame%f < 40) {
			angle = Common.turnTo(angle,targetAngle,0.1f);
		}
		if (stateFrame%f == 40) {
			angle = targetAngle;
		}
		Transform tr = transform.Find("gun");
		
		// 120 is a multiple of 10, so stateFrame%10==0 forces stateFrame%120 onto a multiple of
		// 10; within 46..59 only 50 qualifies, which gives one shot per cycle.
		if (stateFrame%10 == 0 && stateFrame%f>45 && stateFrame%f<60) {
			Common.PlaySound("turret1");
			GameObj obj = MapManager.GetInstance().spawnWeapon(this,tr.position,1);
			obj.angle = angle;
			obj.walkSpeed = 0.2f;
		}
		
		// The gun child keeps a -90 pitch and takes the turret's yaw in degrees.
		tr.eulerAngles = new Vector3(-90,angle/Mathf.PI*180,0);
		
	}
	
	/// <summary>
	/// Gas turret with a 7-unit range and a 240-frame cycle. It sprays opposing pairs of gas shots
	/// early in each cycle and, if spin.y is 1, turns a quarter turn near the end.
	/// </summary>
	private void doTurretGas1()
	{
		// Because the range check below resets stateFrame to 0, this ground snap and the 90-degree
		// rounding can run again after the target leaves and returns.
		if (stateFrame == 1) {
			pos.y = Common.getGroundHeight(pos+Vector3.up);
			float w = Mathf.PI/2;
			angle = targetAngle = Mathf.RoundToInt(angle/w)*w;
			
			spin.y = 0;
			// spin.y is used here as a 0-or-1 flag: half of these turrets rotate and half stay
			// fixed.
			if (Common.Rnd(100,this)<50) {
				spin.y = 1;
			}
		}
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>7) {
			
			vel = Vector3.zero;
			stateFrame = 0;
			return;
		}
		
		int f = 240;
		// Frames 181..239 each add π/120, about 88.5 degrees in all. The snap to targetAngle on
		// frame 1 of the next cycle then makes the turn exactly π/2 and removes any drift.
		if (stateFrame%f > 180) {
			float a = Mathf.PI/6/20;
			angle += spin.y*a;
		}
		
		if (stateFrame%f == 1) {
			if (spin.y>0) {
				targetAngle += Mathf.PI/2;
			}
			angle = targetAngle;
		}
		
		transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
		// Volleys fall on cycle frames 0, 6, 12 and 18. Each volley fires two shots of kind 9, the
		// second turned by π so they fly in opposite directions.
		if (stateFrame%6 == 0 && stateFrame%f < 20) {			
			Transform tr = transform.Find("gun");
			for (int n = 0; n<2; n++) {
				GameObj obj = MapManager.GetInstance().spawnWeapon(this,tr.position,9);
				obj.angle += n*Mathf.PI;
				obj.walkSpeed = 0.26f;
				// Only volleys on multiples of 12 (frames 0 and 12) keep their SphereCollider; the
				// volleys at frames 6 and 18 have it disabled.
				if (stateFrame%12>0) {
					SphereCollider ce = obj.GetComponent<SphereCollider>();
					if (ce != null) { 
						ce.enabled = false;
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Spectre2 moves in cardinal directions on the ground. When it stops making progress it turns
	/// a quarter turn in a fixed direction chosen at spawn.
	/// </summary>
	private void doEnemySpectre2()
	{
		// invFrame is pushed 10 frames ahead on every call, before any range check.
		invFrame = Common.FrameCount()+10;
		if (stateFrame == 1) {
			spin.y = Mathf.PI/2;
			if (Common.Rnd(100,this)<50) {
				spin.y = -Mathf.PI/2;
			}
			
			MeshRenderer[] list = GetComponentsInChildren<MeshRenderer>();
			for (int n = 0; n<list.Length; n++) {
				// Each renderer's material colour keeps its RGB and has its alpha set to 0.7.
				Color c = list[n].material.color;
				Color c2 = new Color(c.r,c.g,c.b,0.7f);
				list[n].material.color = c2;
			}
		}
		
		// This routine does not reset stateFrame on losing the target, unlike the others here.
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>20) {
			
			vel = Vector3.zero;
			
			return;
		}
		
		
		if (stateFrame%300 == 1) {
			if (targetObj==Player.GetMyPlayer()) {
				ownerID = Common.getMyPlayerID();
			}
			if (ownerID == Common.getMyPlayerID()) {
				sendAction();
			}	
		}
		
		if (stateFrame%60 == 1) {
			// A new cardinal heading is picked every 60 frames. Within 12 units there is a 25%
			// chance it instead steps diagonally toward the target on both axes and snaps its
			// facing to the nearest 90 degrees.
			angle = Common.Rnd(4,this)*Mathf.PI/2;
			
			vel.x = Mathf.Sin(angle)*walkSpeed;
			vel.z = Mathf.Cos(angle)*walkSpeed;
			
			if (Common.getDist3(targetObj.pos-pos)<12 && Common.Rnd(100,this)<25) {
				// An axis where pos equals the target's coordinate keeps the cardinal velocity
				// from the random heading.
				if (pos.x<targetObj.pos.x)
					vel.x = walkSpeed;
				if (pos.x>targetObj.pos.x)
					vel.x = -walkSpeed;
				if (pos.z<targetObj.pos.z)
					vel.z = walkSpeed;
				if (pos.z>targetObj.pos.z)
					vel.z = -walkSpeed;
			
				angle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				float w = Mathf.PI/2;
				angle = Mathf.RoundToInt(angle/w)*w;
			}
		}
		
		// A move of under 0.01 since oldPos is taken as blocked; turning by spin.y (±π/2) sends it
		// along the next side, like following a wall.
		if (Common.getDist3(pos,oldPos) < 0.01f) {
			angle += spin.y;
			vel.x = Mathf.Sin(angle)*walkSpeed;
			vel.z = Mathf.Cos(angle)*walkSpeed;
		}
		
		transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
		
		// A strong downward speed keeps it pressed to the ground.
		vel.y = -1.0f;
	} 
	/// <summary>
	/// Spectre floats freely: it discards its controller and drifts toward the target with a sine
	/// bob.
	/// </summary>
	private void doEnemySpectre()
	{
		invFrame = Common.FrameCount()+10;
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>20) {
			
			vel = Vector3.zero;
			stateFrame = 0;
			return;
		}
		
		if (stateFrame == 1 && control != null) {
			// Destroying and nulling control removes collision-driven movement. The null check
			// above then keeps this block from running again when stateFrame returns to 1.
			Destroy(control);
			control = null;
			
			MeshRenderer[] list = GetComponentsInChildren<MeshRenderer>();
			for (int n = 0; n<list.Length; n++) {
				Color c = list[n].material.color;
				Color c2 = new Color(c.r,c.g,c.b,0.7f);
				list[n].material.color = c2;
			}
		}
		
		if (stateFrame%120 == 1) {
			if (targetObj==Player.GetMyPlayer()) {
				ownerID = Common.getMyPlayerID();
			}
			if (ownerID == Common.getMyPlayerID()) {
				sendAction();
			}	
		}
		
		if (stateFrame%60 == 1) {
			// Wander target is the current angle plus Rnd(2). Within 12 units there is a 60%
			// chance it switches to the bearing to the target, and both cases get a further -1..+1
			// jitter.
			targetAngle = angle+Common.Rnd(2f);
			if (Common.getDist3(pos,targetObj.pos)<12 && Common.Rnd(100,this)<60) {
				targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			}
			targetAngle += -1+Common.Rnd(2f,this);
		}
		
		// The bob has a period of 2π·20, about 126 frames, and an amplitude of 0.07. It is
		// overridden when more than 1 unit above or below the target's height.
		vel.y = Mathf.Sin((float)stateFrame/20)*0.07f;
		if (pos.y < targetObj.pos.y-1)
			vel.y = 0.02f;
		if (pos.y > targetObj.pos.y+1)
			vel.y = -0.02f;
		
		// Velocity uses the angle from before this frame's turnTo, so the motion lags the facing
		// by one frame.
		vel.x = Mathf.Sin(angle)*walkSpeed;
		vel.z = Mathf.Cos(angle)*walkSpeed;
		
		angle = Common.turnTo(angle,targetAngle,0.06f);
		transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
	}
	/// <summary>
	/// Poliana circles the target at 4 to 7 units, shoots on a 120-frame timer and splits into
	/// three enemies when it dies.
	/// </summary>
	private void doEnemyPoliana()
	{
		// The death state skips the range check, so the split still happens with no target nearby.
		if (state != ENEMYPOLIANA+AIDEATH && (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18)) {
			vel = Vector3.zero;
			
			stateFrame = 0;
			return;
		}
		
		if (state == ENEMYPOLIANA) {
			if (stateFrame%120 == 1) {
				if (targetObj==Player.GetMyPlayer()) {
					ownerID = Common.getMyPlayerID();
				}
				if (ownerID == Common.getMyPlayerID()) {
					sendAction();
				}	
			}
			
			if (stateFrame%60 == 1) {
				// Atan2 of pos minus target gives the direction from the target to this enemy. The
				// chosen point therefore stays on this side of the target, within ±1.5 rad.
				float a = Mathf.Atan2(pos.x-targetObj.pos.x,pos.z-targetObj.pos.z);
				a += -1.5f+Common.Rnd(3f,this);
				targetPos = targetObj.pos;
				float d = 4+Common.Rnd(3f);
				targetPos.x += Mathf.Sin(a)*d;
				targetPos.z += Mathf.Cos(a)*d;
			}
			
			vel = Vector3.down*0.2f;
			// Each axis moves only when more than walkSpeed away from targetPos, a dead band that
			// stops overshoot and jitter. For example, with walkSpeed 0.05 and an offset of 0.03,
			// vel.x stays 0.
			if (pos.x < targetPos.x-walkSpeed)
				vel.x = walkSpeed;
			if (pos.x > targetPos.x+walkSpeed)
				vel.x = -walkSpeed;
			if (pos.z < targetPos.z-walkSpeed)
				vel.z = walkSpeed;
			if (pos.z > targetPos.z+walkSpeed)
				vel.z = -walkSpeed;
			
			angle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
			
			if (stateFrame%120 == 30) {
				angle += -1+Common.Rnd(2f,this);
				
				transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
				GameObj obj = MapManager.GetInstance().spawnWeapon(this,pos+Vector3.up,12);
				obj.walkSpeed = 0.12f;
			}
		}
		
		if (state == ENEMYPOLIANA+AIDEATH) {
			// Three children of kind 16 appear at x-0.8, x and x+0.8. Incrementing spawnID gives
			// each one a distinct ID built from this enemy's objectID.
			for (int n = -1; n<=1; n++) {
				spawnID ++;
				GameObj obj2 = MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID,16,pos.x+n*0.8f,pos.z);
				if (obj2) {
					obj2.invFrame = Common.FrameCount()+40;
				}
			}
			// Leaving this state makes the split happen on one call only.
			setState(S_DIE);
		}
	}
	
	
	
	
	/// <summary>
	/// Giant rat steers toward a jittered bearing and sprints at four times walkSpeed during frames
	/// 91..119 of every 120.
	/// </summary>
	private void doEnemyGiantRat()
	{
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18) {
			vel = Vector3.zero;
			stateFrame = 0;
			return;
		}
		if (stateFrame%120 == 1) {
			if (targetObj==Player.GetMyPlayer()) {
				ownerID = Common.getMyPlayerID();
			}
			if (ownerID == Common.getMyPlayerID()) {
				sendAction();
			}	
		}
		
		if (stateFrame%40 == 1) {
			targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			targetAngle += -1+Common.Rnd(2f,this);
		}
		
		if (hurtFrame == Common.FrameCount()) {
			GetComponent<Animation>().Play(hurtAnim);
		}
		
		// Locomotion clips restart 9 frames after a hit and every 10 frames after that, so the
		// hurt clip plays briefly before walk or run takes over again.
		if ((Common.FrameCount()-hurtFrame)%10 == 9) {
			if (stateFrame%120 > 90) {
				GetComponent<Animation>().Play(skeleton+"run");
			}  else {
				GetComponent<Animation>().Play(walkAnim);
			}
		}
		
		float rate = walkSpeed; 
		if (stateFrame%120 > 90) {
			rate = walkSpeed*4;
		}

		vel.x = Mathf.Sin(angle)*rate;
		vel.z = Mathf.Cos(angle)*rate;
		vel.y = -0.2f;
		
		angle = Common.turnTo(angle,targetAngle,0.06f);
		transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
	}
		
	
	
	
	/// <summary>
	/// Vampire bat circles at 4 to 7 units, choosing a new point every 30 frames, moves three times
	/// faster in frames 90..119 of each 120 and spits a kind-13 shot at frame 30.
	/// </summary>
	private void doEnemyVampireBat()
	{
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18) {
			vel = Vector3.zero;
			
			stateFrame = 0;
			return;
		}
		
		if (stateFrame%120 == 1) {
			if (targetObj==Player.GetMyPlayer()) {
				ownerID = Common.getMyPlayerID();
			}
			if (ownerID == Common.getMyPlayerID()) {
				sendAction();
			}	
		}
		
		if (stateFrame%30 == 1) {
			float a = Mathf.Atan2(pos.x-targetObj.pos.x,pos.z-targetObj.pos.z);
			a += -1.5f+Common.Rnd(3f,this);
			targetPos = targetObj.pos;
			float d = 4+Common.Rnd(3f);
			targetPos.x += Mathf.Sin(a)*d;
			targetPos.z += Mathf.Cos(a)*d;
			
			GetComponent<Animation>().Play(walkAnim);
		}
		
		float rate = walkSpeed; 
		vel = Vector3.down*0.4f;
		if (stateFrame%120 >= 90) {
			rate = walkSpeed*3;
		}
		
		// The dead band here uses rate, so it widens during the speed burst.
		if (pos.x < targetPos.x-rate)
			vel.x = rate;
		if (pos.x > targetPos.x+rate)
			vel.x = -rate;
		if (pos.z < targetPos.z-rate)
			vel.z = rate;
		if (pos.z > targetPos.z+rate)
			vel.z = -rate;
		
		angle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
		transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
		
		
		
		if (stateFrame%120 == 30) {
			angle += -1.5f+Common.Rnd(3f,this);
			
			transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
			GameObj obj = MapManager.GetInstance().spawnWeapon(this,pos+Vector3.up*1.2f,13);
		}
	}
	
	
	/// <summary>
	/// Rat King boss: a 240-frame intro, then two alternating 1200-frame phases, summoning plus
	/// single shots, and a laser plus sprays.
	/// </summary>
	private void doRatKing()
	{
		if (state == ENEMYRATKING+AIINTRO) {
			if (stateFrame == 1) {
				initEnemy();
				
				GameUI.setBoss(this,"THE RAT KING");
				Common.PlayForcedSound("enemyratkingintro");
			}
			
			// invFrame stays 2 frames ahead for the whole intro.
			invFrame = Common.FrameCount()+2;
			
			if (stateFrame>240) {
				setState(defaultState);
			}
			return;
		}
		
		
		// Range is 40 units. Stopping the Animation freezes the model while it waits.
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>40) {
			vel = Vector3.zero;
			stateFrame = 0;
			GetComponent<Animation>().Stop();
			return;
		}
		
		if (state == ENEMYRATKING) {
			// phaseFrame marks the phase end 1200 frames out; it is set only when stateFrame is 1
			// and prevState differs from state.
			if (stateFrame == 1 && prevState!=state) {
				phaseFrame = Common.FrameCount()+1200;
			}
			
			// diff counts frames since the phase began. For example, a start at frame 5000 gives
			// phaseFrame 6200, and at frame 5300 diff = 1200+5300-6200 = 300.
			int diff = 1200+Common.FrameCount()-phaseFrame;
	
			
			if (stateFrame%180 == 1) {
				if (GameUI.mapID == 9) {
					GameUI.setMidBoss(this,"THE RAT KING");
				}
				if (targetObj==Player.GetMyPlayer()) {
					ownerID = Common.getMyPlayerID();
				}
				if (ownerID == Common.getMyPlayerID()) {
					sendAction();
				}	
			}
			
			if (stateFrame%30 == 1) {
				
				float a = Mathf.Atan2(pos.x-targetObj.pos.x,pos.z-targetObj.pos.z);
				a += -2f+Common.Rnd(4f,this);
				targetPos = targetObj.pos;
				float d = 5+Common.Rnd(3f);
				targetPos.x += Mathf.Sin(a)*d;
				targetPos.z += Mathf.Cos(a)*d;
			}
			
			
			float rate = walkSpeed;
			
			vel = Vector3.down*0.4f;
			
			if (stateFrame%120 >= 90) {
				rate = walkSpeed*2;
			}
			angle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
			
			// In each 800-frame cycle, frames 0..119 play the summon clip and frames 120..219
			// spawn minions. The rest of the cycle is spent walking and shooting.
			if (diff%800 < 220) {
			
				if (diff%800 == 120) {
					Common.PlayForcedSound("enemyratkingsummon");
				}
				
				if (diff%800<120) {
					GetComponent<Animation>().Play(skeleton+"summon");
				} else if (stateFrame%20 == 0) {
					spawnID++;
					
					
					Vector3 spawnPos = transform.position;
					if (objLink!=null)
						spawnPos = objLink.transform.position;
					
					if (GameUI.mapID == 9 && objLink3 != null) {
						spawnPos = objLink3.transform.position;
					}
					
					spawnPos.x += -0.5f+Common.Rnd(1f,this);
					spawnPos.z += -0.5f+Common.Rnd(1f,this);
					
					GameObj obj2 = MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID,9,spawnPos.x,spawnPos.z);
					if (obj2) {
						obj2.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
						obj2.invFrame = Common.FrameCount()+20;
					}
					
					spawnID++;
					
					// If objLink2 is null, the second minion starts from the first one's already
					// jittered position and is jittered again.
					if (objLink2!=null)
						spawnPos = objLink2.transform.position;
					
					spawnPos.x += -0.5f+Common.Rnd(1f,this);
					spawnPos.z += -0.5f+Common.Rnd(1f,this);
					obj2 = MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID,9,spawnPos.x,spawnPos.z);
					if (obj2) {
						obj2.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
						obj2.invFrame = Common.FrameCount()+20;
					}
					
				}
			} else {
				
				if (pos.x < targetPos.x-rate)
					vel.x = rate;
				if (pos.x > targetPos.x+rate)
					vel.x = -rate;
				if (pos.z < targetPos.z-rate)
					vel.z = rate;
				if (pos.z > targetPos.z+rate)
					vel.z = -rate;
				
				
				
				if (stateFrame%180 == 30 || stateFrame%180 == 80) {
					GetComponent<Animation>().Play(skeleton+"shoot");
				}
				
				if (stateFrame%180 == 40 || stateFrame%180 == 90) {
					angle += -0.6f+Common.Rnd(1.2f,this);
					
					transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
					
					
					Transform arm1 = transform.Find("body/rightshoulder/rightarm");
					GameObj obj = MapManager.GetInstance().spawnWeapon(this,arm1.position,14);
				}
			}
			// Once the 1200 frames are up it switches to the laser phase and syncs.
			if (Common.FrameCount()>phaseFrame) {
				setState(ENEMYRATKING+AIATTACK1);
				sendAction();
			}
			return;
		}
		
		
		if (state == ENEMYRATKING+AIATTACK1){
		
			if (stateFrame == 1 && prevState!=state) {
				phaseFrame = Common.FrameCount()+1200;
			}
			
			int diff = 1200+Common.FrameCount()-phaseFrame;
	
			if (stateFrame%180 == 1) {
				if (targetObj==Player.GetMyPlayer()) {
					ownerID = Common.getMyPlayerID();
				}
				if (ownerID == Common.getMyPlayerID()) {
					sendAction();
				}	
			}
			
			
			if (stateFrame%30 == 1) {
				
				float a = Mathf.Atan2(pos.x-targetObj.pos.x,pos.z-targetObj.pos.z);
				a += -2f+Common.Rnd(4f,this);
				targetPos = targetObj.pos;
				float d = 6+Common.Rnd(3f);
				targetPos.x += Mathf.Sin(a)*d;
				targetPos.z += Mathf.Cos(a)*d;
			}
			
			
			
			
			float rate = walkSpeed;
			
			vel = Vector3.down*0.4f;
			if (stateFrame%120 >= 90) {
				rate = walkSpeed*3;
			}
			
			// In each 600-frame cycle, frames 0..79 are the laser. Its clip and sound start at
			// diff 1, and from diff 31 both arms fire kind-1 shots every 6 frames at speeds 0.14
			// and 0.12.
			if (diff%600 < 80) {
			
				if (diff%600 == 1) {
					GetComponent<Animation>().Play(skeleton+"shoot2");
					Common.PlayForcedSound("enemyratkinglaser");
				}
				
				if (diff%600 > 30 && stateFrame%6 == 0) {
					Transform arm2 = transform.Find("body/leftshoulder/leftarm/weapon");
					GameObj obj = MapManager.GetInstance().spawnWeapon(this,arm2.position,1);
					obj.walkSpeed = 0.14f;
					
					arm2 = transform.Find("body/rightshoulder/rightarm");
					obj = MapManager.GetInstance().spawnWeapon(this,arm2.position,1);
					obj.walkSpeed = 0.12f;
				}
			} else {
				
				// During the laser only the downward velocity is set and the facing is not
				// updated, so the boss stands still and holds its aim.
				if (pos.x < targetPos.x-rate)
					vel.x = rate;
				if (pos.x > targetPos.x+rate)
					vel.x = -rate;
				if (pos.z < targetPos.z-rate)
					vel.z = rate;
				if (pos.z > targetPos.z+rate)
					vel.z = -rate;
				
				angle = Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
				
				if (stateFrame%180 == 30 || stateFrame%180 == 70) {
					GetComponent<Animation>().Play(skeleton+"shoot");
				}
				
				if (stateFrame%180 == 40 || stateFrame%180 == 80) {
					angle += -0.6f+Common.Rnd(1.2f,this);
					
					transform.eulerAngles = new Vector3(0,angle/Mathf.PI*180,0);
					
					
					Transform arm1 = transform.Find("body/rightshoulder/rightarm");
					GameObj obj = MapManager.GetInstance().spawnWeapon(this,arm1.position,15);
					// Kind-15 shots get a random speed between 0.11 and 0.22 when Rnd returns 0 to
					// 0.11.
					obj.walkSpeed = 0.11f+Common.Rnd(0.11f,this);
				}
				
			}
			
			
			// After 1200 frames it returns to the summoning phase, whose entry sets a new
			// phaseFrame.
			if (Common.FrameCount()>phaseFrame) {
				setState(ENEMYRATKING);
				sendAction();
			} 
		}
	}

}
