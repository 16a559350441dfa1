/*
 * Per-frame AI handlers for several enemy kinds and for the baker boss. Each handler reads and
 * writes shared fields: stateFrame counts frames in the current state, targetObj and pos give the
 * chase geometry, and angle, targetAngle and vel drive movement. Timed actions key off stateFrame
 * modulo a period, so they fire once per cycle. The owning client re-sends state through
 * sendAction at intervals. Handlers change behaviour only through setState: walkers that meet a
 * ledge switch to S_AROUNDWALL, which returns to defaultState, and the baker cycles walk, flame
 * and crate states on phaseFrame deadlines.
 */
using System.Collections;
using UnityEngine;

public partial class Enemy : Character{
	void doEnemyBrock(){
		// With no target, or a target more than 22 away in x/z, stateFrame is held at 0, so the
		// modulo-keyed steps below restart from their first tick when the target comes back.
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>22){
			stateFrame=0;
			vel = Vector3.zero;
			return;
		}
		
		RaycastHit hitInfoTemp;
		// The line-of-sight ray starts 4 above the enemy and aims 1 above the target, and
		// checkDist stops it 1 short of that point.
		Vector3 dirTemp = Vector3.Normalize(targetObj.pos+Vector3.up-(pos+Vector3.up*4));
		Ray ray = new Ray(pos+Vector3.up*4,dirTemp);
		Transform chain =transform.Find("chain");
		Transform rock = transform.Find("rock");
		float checkDist = Common.getDist3(targetObj.pos+Vector3.up-(pos+Vector3.up*4))-1;
		// When the view is blocked, rock and chain are moved 20 below the enemy and scale drops to
		// 0.4. Growth of 0.04 per frame then takes about 15 frames to restore the full orbit once
		// sight returns.
		if(Physics.Raycast(ray,out hitInfoTemp,checkDist,Common.layerMask)){
			rock.position = transform.position+Vector3.down*20;
			chain.position = transform.position+Vector3.down*20;
			scale = 0.4f;			
			vel = Vector3.zero;
			return;
		}
				
		// phaseFrame acts here as a one-time flag: the first visible frame shifts spawnFrame back
		// by a random amount, which offsets this enemy's rock phase in th.
		if(phaseFrame==0){
			phaseFrame = 1;
			spawnFrame -= Common.Rnd(300, this);
		}
				
		// Only the owner broadcasts, on frames 1, 181, 361 and so on.
		if(stateFrame%180==1 && ownerID == Common.getMyPlayerID()){
			sendAction();
		}
		// Every 60 frames the heading is re-rolled: below 20 turns +90°, below 40 turns -90°,
		// below 70 faces the target, and the rest keep the old targetAngle. Side contact overrides
		// all of these with +90°. Snapping to multiples of π/2 keeps paths axis-aligned, for
		// example 1.2 / 1.571 rounds to 1, giving π/2.
		if(stateFrame%60==1){
			float angleStep = (float)Mathf.PI/2;
			int num = Common.Rnd(100, this);
			if(num<20){
				targetAngle = angle+(float)Mathf.PI*90/180;
			}else if(num<40){
				targetAngle = angle-(float)Mathf.PI*90/180;
			}else if(num<70){
				targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			}
			if((control.collisionFlags & CollisionFlags.Sides) !=0){
				targetAngle = angle+(float)Mathf.PI*90/180;
			}
			targetAngle = Mathf.RoundToInt(targetAngle/angleStep)*angleStep;
		}
		
		if(scale<1){
			scale += 0.04f;
		}
		
		// th advances 0.025 radians per frame after spawnFrame, and spawnPos.x+z adds a per-enemy
		// phase. The rock circles at radius 8*scale and height 1.
		float th = (spawnPos.x+spawnPos.z+(Common.FrameCount()-spawnFrame)*2.5f)*0.01f;
		Vector3 posTemp = new Vector3(
			Mathf.Sin(th)*scale*8,
			1,
			Mathf.Cos(th)*scale*8
		);
		
		if(rock!=null){
			rock.position = pos+posTemp;
		}
		
		Transform fistL = transform.Find("body/shoulderL/armL/fistL");
		// The chain is anchored at the left fist and pitched by the angle from vertical (angleY)
		// and yawed by angleXZ, so it points at the rock. Its y scale follows the fist-to-rock
		// distance divided by 8.
		if(chain!=null && fistL!=null){
			chain.position = fistL.position;
			float vy = Common.getDist(rock.position.x-chain.position.x, rock.position.z-chain.position.z);
			float angleY = Mathf.Atan2(vy, rock.position.y-chain.position.y);
			float angleXZ = Mathf.Atan2(rock.position.x-chain.position.x, rock.position.z-chain.position.z);
			chain.eulerAngles = new Vector3(angleY*180/3.1415927f, angleXZ*180/3.1415927f, 0);
			
			float chainLength = Common.getDist3(rock.position, chain.position);
			rock.eulerAngles = new Vector3(0,th*120,0);
			chain.localScale = new Vector3(1.5f, chainLength/8, 1.5f);
		}
		
		// The walk clip is restarted on frames where (now - hurtFrame) % 10 == 9, which also
		// resumes walking 9 frames after a hit.
		if((Common.FrameCount()-hurtFrame)%10==9){
			GetComponent<Animation>().Play(walkAnim);
		}
		
		// The model always faces the target, while movement follows angle, so the enemy can
		// sidestep while looking at the player.
		float angle2 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
		transform.eulerAngles = new Vector3(0,angle2*180/(float)Mathf.PI,0);
		
		const float turnSpeed = 0.09f;
		angle = Common.turnTo(angle, targetAngle, turnSpeed);
		
		vel.x = Mathf.Sin(angle)*walkSpeed;
		vel.z = Mathf.Cos(angle)*walkSpeed;
		vel.y = -0.1f;
		
		// After 60 frames in the state, side contact calls setState with the current state.
		if(stateFrame>60 && (control.collisionFlags & CollisionFlags.Sides) !=0){
			setState(state);						
		}
	}
	void doEnemyWatcher(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>16){
			stateFrame=0;
			vel = Vector3.zero;
			return;
		}
		// Whoever the enemy targets claims ownership locally, and only the owner sends updates,
		// every 60 frames.
		if(stateFrame%60==1){
			if(targetObj==Player.GetMyPlayer()){
				ownerID = Common.getMyPlayerID();
			}
			if(ownerID == Common.getMyPlayerID()){
				sendAction();
			}
		}
		if(stateFrame%60==1){
			float angleStep = (float)Mathf.PI/2;
			int num = Common.Rnd(100, this);
			if(num<20){
				targetAngle = angle+(float)Mathf.PI*90/180;
			}else if(num<40){
				targetAngle = angle-(float)Mathf.PI*90/180;
			}else if(num<70){
				targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			}
			if((control.collisionFlags & CollisionFlags.Sides) !=0){
				targetAngle = angle+(float)Mathf.PI*90/180;
			}
			targetAngle = Mathf.RoundToInt(targetAngle/angleStep)*angleStep;
		}
		
		const float turnSpeed = 0.09f;
		angle = Common.turnTo(angle, targetAngle, turnSpeed);
		
		transform.eulerAngles = new Vector3(0,angle*180/(float)Mathf.PI,0);
				
		vel.x = Mathf.Sin(angle)*walkSpeed;
		vel.z = Mathf.Cos(angle)*walkSpeed;
		vel.y = -0.1f;
		
		if(stateFrame>60 && (control.collisionFlags & CollisionFlags.Sides) !=0){
			setState(state);						
		}
		
		
		// Every 30 frames a type 2 weapon spawns 0.8 up and 0.5 ahead along targetAngle. It is
		// also shifted sideways, perpendicular to angle, by a random amount in [-2.3, 2.3).
		if(stateFrame%30==0){
			float colAngle = targetAngle;
			float angleL = angle+(float)Mathf.PI/2;
			float colOffset = -2.3f+Common.Rnd(4.6f, this);
			Vector3 posL = new Vector3(
				Mathf.Sin(angleL)*colOffset,
				0,
				Mathf.Cos(angleL)*colOffset
			);
			Vector3 posFront = new Vector3(
				Mathf.Sin(colAngle)*0.5f,
				0.8f,
				Mathf.Cos(colAngle)*0.5f
			);
			MapManager.GetInstance().spawnWeapon(this, pos+posFront+posL, 2);
		}
		
	}
	
	void doEnemyRebel1(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>18){
			stateFrame=0;
			vel = Vector3.zero;
			return;
		}
		// The shoot sub-state plays its clip on frame 1 and fires on frames 20 and 30. It returns
		// to ENEMYREBEL1 on frame 40, which in turn re-enters this sub-state on its own frame 40.
		if(state == ENEMYREBEL1+4){
			if(stateFrame==1){
				GetComponent<Animation>().Play("enemygoblinarchershoot");
				// The enemy cannot be hit for 22 frames at the start of the shot.
				invFrame = Common.FrameCount()+22;
			}
			if(stateFrame==20 || stateFrame==30){
				float angle2 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
				// Each shot aims at the target plus a random spread in [-0.5, 0.5).
				angle2 += -0.5f+Common.Rnd(1f, this);
				Vector3 posFront = new Vector3(
					Mathf.Sin(angle2)*0.5f,
					0.8f,
					Mathf.Cos(angle2)*0.5f
				);
				GameObj shuriken = MapManager.GetInstance().spawnWeapon(this, pos+posFront, 1);
				shuriken.angle = angle2;
				
			}
			if(stateFrame==40){
				setState(ENEMYREBEL1);
			}
		}
		if(state == ENEMYREBEL1){
			if(stateFrame%60==1){
				if(targetObj==Player.GetMyPlayer()){
					ownerID = Common.getMyPlayerID();
				}
				if(ownerID == Common.getMyPlayerID()){
					sendAction();
				}
			}
			GetComponent<Animation>().Play(walkAnim);
			// Ledge probe: sample the ground 1.3 toward the target from 10 above. A ground height
			// more than 0.5 above the current y hands control to the wall-walking state.
			if(stateFrame%10==0){
				float angle2 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
				Vector3 v = new Vector3(
					Mathf.Sin(angle2)*1.3f,
					10,
					Mathf.Cos(angle2)*1.3f
				);
				if(Common.getGroundHeight(pos+v)>pos.y+0.5f){
					setState(S_AROUNDWALL);
					return;
				}
			}
	
			// Heading and velocity are set only every 30 frames and persist in between. The
			// heading is the target direction plus a random offset in [-0.9, 0.9).
			if(stateFrame%30==1){
				angle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
				angle += -0.9f+Common.Rnd(1.8f, this);
				float angle2 = angle*180/(float)Mathf.PI;
				velDamp = new Vector3(1f,1f,1f);
				vel.x = Mathf.Sin(angle)*walkSpeed;
				vel.z = Mathf.Cos(angle)*walkSpeed;
				vel.y = -0.1f;
			}
			
			if(stateFrame==40){
				setState(ENEMYREBEL1+4);
			}
			float angle3 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			transform.eulerAngles = new Vector3(0,angle3*180/(float)Mathf.PI,0);
			
		}
		
	}
	
	void doEnemyTroop1(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>22){
			stateFrame=0;
			vel = Vector3.zero;
			return;
		}
		// The ownership claim and broadcast here follow the same rule as the other walkers.
		if(stateFrame%60==1){
			if(targetObj==Player.GetMyPlayer()){
				ownerID = Common.getMyPlayerID();
			}
			if(ownerID == Common.getMyPlayerID()){
				sendAction();
			}
		}
		// This is the same ledge probe as the archer's: 1.3 ahead toward the target, with a 0.5
		// rise threshold.
		if(stateFrame%10==0){
			float angle2 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			Vector3 v = new Vector3(
				Mathf.Sin(angle2)*1.3f,
				10,
				Mathf.Cos(angle2)*1.3f
			);
			if(Common.getGroundHeight(pos+v)>pos.y+0.5f){
				setState(S_AROUNDWALL);
				return;
			}
		}
		
		
		// The wider random spread of ±1.2 radians makes the walk zigzag. The model is turned to
		// face the target only on these 30-frame ticks.
		if(stateFrame%30==1){
			GetComponent<Animation>().Play(walkAnim);
			angle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			angle += -1.2f+Common.Rnd(2.4f, this);
			float angle2 = angle*180/(float)Mathf.PI;
			velDamp = new Vector3(1f,1f,1f);
			vel.x = Mathf.Sin(angle)*walkSpeed;
			vel.z = Mathf.Cos(angle)*walkSpeed;
			vel.y = -0.1f;
			
			float angle3 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			transform.eulerAngles = new Vector3(0,angle3*180/(float)Mathf.PI,0);
		}
		
	}
	void doEnemyZambarbone(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>25){
			stateFrame=0;
			vel = Vector3.zero;
			return;
		}
		if(stateFrame%60==1){
			if(targetObj==Player.GetMyPlayer()){
				ownerID = Common.getMyPlayerID();
			}
			if(ownerID == Common.getMyPlayerID()){
				sendAction();
			}
		}
		// Here the model turns to face the target every frame and the walk clip is replayed every
		// frame.
		GetComponent<Animation>().Play(walkAnim);		
		float angle2 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
		transform.eulerAngles = new Vector3(0,angle2*180/(float)Mathf.PI,0);
		
		
		if(stateFrame%10==0){
			float angle5 = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			Vector3 v = new Vector3(
				Mathf.Sin(angle5)*1.3f,
				10,
				Mathf.Cos(angle5)*1.3f
			);
			if(Common.getGroundHeight(pos+v)>pos.y+0.5f){
				setState(S_AROUNDWALL);
				return;
			}
		}
		
		
		// Each 30-frame tick re-rolls the heading within ±1.2 radians of the target direction.
		if(stateFrame%30==1){
			angle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			angle += -1.2f+Common.Rnd(2.4f, this);
			float angle3 = angle*180/(float)Mathf.PI;
			velDamp = new Vector3(1f,1f,1f);
			
			vel.x = Mathf.Sin(angle)*walkSpeed;
			vel.z = Mathf.Cos(angle)*walkSpeed;
			vel.y = -0.1f;
			
			// This only holds on ticks where stateFrame % 300 is 1, for example frames 1, 301 and
			// 601. Those ticks become a triple-speed dash with velDamp 0.99 instead of 1.
			if(stateFrame%300<30){
				velDamp = new Vector3(0.99f,0.99f,0.99f);
				vel.x = Mathf.Sin(angle)*walkSpeed*3f;
				vel.z = Mathf.Cos(angle)*walkSpeed*3f;
			}
		}
		
	}
	
	void doAroundWall(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>25){
			vel = Vector3.zero;
			stateFrame=0;
			return;
		}
		// Every 180 frames the velocity is set toward the target on each axis independently at
		// 1.2× walkSpeed. An axis that is already equal keeps its old value.
		if(stateFrame%180==1){
			velDamp = new Vector3(1,1,1);
			if(pos.x<targetObj.pos.x){
				vel.x = walkSpeed*1.2f;
			}
			if(pos.x>targetObj.pos.x){
				vel.x = -walkSpeed*1.2f;
			}
			if(pos.z<targetObj.pos.z){
				vel.z = walkSpeed*1.2f;
			}
			if(pos.z>targetObj.pos.z){
				vel.z = -walkSpeed*1.2f;
			}
		}
		
		if(stateFrame%30==1){
			GetComponent<Animation>().Play(walkAnim);
		}
		
		// If the enemy has stalled since oldPos but still moved since oldPos2, the last
		// displacement from oldPos2 is reused as velocity to keep sliding along the obstacle.
		if(stateFrame>2 && Common.getDist3(oldPos, pos)<0.01f && Common.getDist3(oldPos2, pos)>0.01f){
			vel.x = pos.x-oldPos2.x;
			vel.z = pos.z-oldPos2.z;
		}
		// Fast travel along z, meaning more than 2.39× walkSpeed since oldPos2, re-aims x toward
		// the target. This only happens when x is off by more than 2× walkSpeed, and the check
		// after it mirrors this for x travel.
		if(Mathf.Abs(pos.z-oldPos2.z)>walkSpeed*2.39f){
			if(pos.x<targetObj.pos.x-walkSpeed*2){
				vel.x = walkSpeed*1.2f;
			}
			if(pos.x>targetObj.pos.x+walkSpeed*2){
				vel.x = -walkSpeed*1.2f;
			}
		}
		if(Mathf.Abs(pos.x-oldPos2.x)>walkSpeed*2.39f){
			if(pos.z<targetObj.pos.z-walkSpeed*2){
				vel.z = walkSpeed*1.2f;
			}
			if(pos.z>targetObj.pos.z+walkSpeed*2){
				vel.z = -walkSpeed*1.2f;
			}
		}
		
		// The first frame without side contact arms a 10-frame exit timer, and later contact does
		// not cancel it. For example, free at frame 100 sets phaseFrame to 110, and frame 110 then
		// returns to defaultState. Under steady contact phaseFrame stays in the past and the enemy
		// keeps wall-walking.
		if((control.collisionFlags & CollisionFlags.Sides) ==0){
			if(phaseFrame<Common.FrameCount()){
				phaseFrame = Common.FrameCount()+10;
			}
		}
		if(Common.FrameCount()==phaseFrame){
			setState(defaultState);
		}
		
		// The facing follows the current velocity rather than the target.
		angle = Mathf.Atan2(vel.x, vel.z);
		transform.eulerAngles = new Vector3(0,angle*180/(float)Mathf.PI,0);
	}
	
	void doTurret1(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>10){
			vel = Vector3.zero;
			stateFrame=0;
			return;
		}
		if(hurtFrame==Common.FrameCount()){
			GetComponent<Animation>().Play(hurtAnim);
		}
		const int period = 180;
		// At the start of each 180-frame cycle the turret aims at the target, snapped to multiples
		// of π/3 (six directions). It turns toward that aim during cycle frames 0 to 59 and fires
		// on frame 60.
		if(stateFrame%period==1){
			targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			float angleStep = (float)Mathf.PI/3;
			targetAngle = Mathf.RoundToInt(targetAngle/angleStep)*angleStep;
		}
		if(stateFrame%period<60){
			const float turnSpeed = 0.05f;
			angle = Common.turnTo(angle, targetAngle, turnSpeed);
		}
		Transform gun = transform.Find("gun");
		if(stateFrame%period==60){
			// The angle is snapped exactly onto the aim before firing, so the type 32 bullet
			// leaves from the gun along the chosen direction.
			angle = targetAngle;
			GameObj bullet = MapManager.GetInstance().spawnWeapon(this, gun.position, 32);
			bullet.angle = angle;
		}
		
		gun.eulerAngles = new Vector3(-120f,angle*180/(float)Mathf.PI,0);
	}
	void doWait(){
		if(stateFrame==1 && name=="enemywormulon"){
			print(name+" doWait ");
		}
		invFrame = Common.FrameCount()+2; //don't get hit at initial frame
		// The activation radius is 14 by default, 9 on maps 11 and 6, and 30 on map 7. It is
		// measured in 3D to the local player.
		int range = 14;
		if(GameUI.mapID==11){
			range = 9;
		}
		if(GameUI.mapID==6){
			range = 9;
		}
		if(GameUI.mapID==7){
			range = 30;
		}
		if(Player.GetMyPlayer() && Common.getDist3(Player.GetMyPlayer().pos, pos)<range){
			// A positive introState is played before the normal behaviour. Otherwise the enemy
			// starts in defaultState, and either way the change is broadcast.
			if(introState>0){
				if(name=="enemywormulon"){
					print(name+" begin intro ");
				}
				setState(introState);
			}else{
				if(name=="enemywormulon"){
					print(name+" begin default state ");
				}
				setState(defaultState);
			}
			
			sendAction();
		}
	}
	
	void doMidBossWait(){
		
		if(state==S_MIDBOSSWAIT){
			// On stage 10 a mid boss whose z is less than the checkpoint's z is removed on its
			// first waiting frame, and the handler stops because this object is gone.
			if(stateFrame==1 && GameUI.stageID==10 && pos.z<MapManager.checkPointPos.z){
				MapManager.GetInstance().removeObject(this);
				return;
			}
			invFrame = Common.FrameCount()+2; //don't get hit at initial frame
			// The wake-up test here uses x/z distance under 20, unlike doWait's 3D range.
			if(Player.GetMyPlayer() && Common.getDist(Player.GetMyPlayer().pos.x-pos.x,Player.GetMyPlayer().pos.z-pos.z)<20){
				if(introState>0){
					setState(introState);
				}else{
					setState(defaultState);
				}
				sendAction();
			}
		}
		// The intro state registers this enemy as the mid boss with nickName for one frame, then
		// hands straight over to defaultState.
		if(state==S_MIDBOSSINTRO){
			GameUI.setMidBoss(this, nickName);
			setState(defaultState);
		}
	}
	
	void doBaker(){
		// The intro lasts 240 frames. Frame 1 initializes the enemy, shows the boss bar and plays
		// the intro sound, and the idle clip runs until frame 180. Frame 180 flips both the model
		// and angle by 180° and stops animation.
		if(state == ENEMYBAKER+AIINTRO){
			
			if(stateFrame==1){
				initEnemy();
				GameUI.setBoss(this, "THE BAKER");
				Common.PlayForcedSound("enemybakerintro");
			}
			if(stateFrame<180){
				GetComponent<Animation>().Play("enemybakeridle");				
			}
			if(stateFrame==180){
				transform.eulerAngles = new Vector3(0,transform.eulerAngles.y+180,0);
				angle += (float)Mathf.PI;
				GetComponent<Animation>().Stop();				
			}
			invFrame = Common.FrameCount()+2; //don't get hit at initial frame
			if(stateFrame>240){
				setState(defaultState);
			}
			return;
		}
		// The baker has no range check: it freezes only when it has no target at all.
		if(targetObj==null){
			vel = Vector3.zero;
			GetComponent<Animation>().Stop();
			return;
		}
		if(state == ENEMYBAKER){
			// The 12*60-frame deadline is set only when entering from another state, so
			// re-entering ENEMYBAKER via setState does not extend it.
			if(stateFrame==1 && prevState!=state){
				phaseFrame = Common.FrameCount()+12*60;
			}
			if(stateFrame%120==1){
				if(targetObj==Player.GetMyPlayer()){
					ownerID = Common.getMyPlayerID();
				}
				if(ownerID == Common.getMyPlayerID()){
					sendAction();
				}
			}
			// Headings snap to multiples of π/4. Below 20 turns +45°, below 40 turns -45°, below
			// 90 faces the target, and the remaining 10 keep the previous targetAngle.
			if(stateFrame%60==1){
				float angleStep = (float)Mathf.PI/4;
				int num = Common.Rnd(100, this);
				if(num<20){
					targetAngle = angle+angleStep;
				}else if(num<40){
					targetAngle = angle-angleStep;
				}else if(num<90){
					targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
				}
				if((control.collisionFlags & CollisionFlags.Sides) !=0){
					targetAngle = angle+(float)Mathf.PI*90/180;
				}
				targetAngle = Mathf.RoundToInt(targetAngle/angleStep)*angleStep;
			}
			if(hurtFrame==Common.FrameCount()){
				GetComponent<Animation>().Play(hurtAnim);
			}
			
			// Walk-clip restarts are suppressed from cycle frame 100 on, so the shoot clip is not
			// cut off.
			if((Common.FrameCount()-hurtFrame)%10==9 && stateFrame%180<100){
				GetComponent<Animation>().Play(walkAnim);
			}
			// At frame 100 of each 180-frame cycle the boss faces the target with ±0.5 jitter. It
			// cannot be hit for 40 frames, covering the volley on frame 115.
			if(stateFrame%180==100){
				GetComponent<Animation>().Play("enemybakershoot");
				targetAngle = angle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
				angle += -0.5f+Common.Rnd(1f, this);
				invFrame = Common.FrameCount()+40;
			}
			if(stateFrame%180==115){
				const float step = 0.6f;
				// Offsets step from -1.2 by 0.6 while they stay at most 1.2, so the volley fans
				// symmetrically around angle. Each shot is scaled 1.4 and moves at 0.08.
				for(float i=-1.2f;i<=1.2f;i+=step){
					float angle2 = angle+i;
					Vector3 posFront = new Vector3(
						Mathf.Sin(angle2)*1.0f,
						0.8f,
						Mathf.Cos(angle2)*1.0f
					);
					GameObj shuriken = MapManager.GetInstance().spawnWeapon(this, pos+posFront, 1);
					shuriken.transform.localScale = new Vector3(1.4f,1.4f,1.4f);
					shuriken.angle = angle2;
					shuriken.walkSpeed = 0.08f;
				}
			}
			if(stateFrame%180==0){
				Common.PlaySound("enemybakerhoming");
			}
			// During the first 30 frames of each 180, a homing projectile spawns every 5 frames.
			// Its angle is behind the boss, plus a random amount in [-2, 2).
			if(stateFrame%180<30 && stateFrame%5==0){
				float angle2 = (float)Mathf.PI+angle;
				angle2 = angle2+(-2f+Common.Rnd(4f, this));
				float angle3 = angle2;
				Vector3 posFront = new Vector3(
					Mathf.Sin(angle3)*1.0f,
					0.8f,
					Mathf.Cos(angle3)*1.0f
				);
				GameObj shuriken = MapManager.GetInstance().spawnWeapon(this,pos+posFront, 10);
				shuriken.transform.localScale = new Vector3(1.4f,1.4f,1.4f);
				shuriken.angle = angle3;
			}
			const float turnSpeed = 0.09f;
			angle = Common.turnTo(angle, targetAngle, turnSpeed);
			transform.eulerAngles = new Vector3(0,angle*180/(float)Mathf.PI,0);
					
			vel.x = Mathf.Sin(angle)*walkSpeed;
			vel.z = Mathf.Cos(angle)*walkSpeed;
			vel.y = -0.2f;
			
			// Once the 12*60-frame deadline passes, the flame attack begins and is broadcast.
			if(Common.FrameCount()>phaseFrame){
				setState(ENEMYBAKER+AIATTACK1);
				sendAction();
			}
		}else if(state == ENEMYBAKER+AIATTACK1){
			if(stateFrame==1 && prevState!=state){
				// The flame phase lasts 14*60 frames from entry, and its fire sound is loaded up
				// front.
				phaseFrame = Common.FrameCount()+14*60;
				Common.LoadSound("enemybakerfire");
			}
			if(stateFrame%280==1){
				if(targetObj==Player.GetMyPlayer()){
					ownerID = Common.getMyPlayerID();
				}
				if(ownerID == Common.getMyPlayerID()){
					sendAction();
				}
			}
			transform.localScale = new Vector3(2.0f,2.0f,2.0f);
			int period = 280;
			vel.y = -0.2f;
			// The flame attack runs on a 280-frame cycle. Frame 40 picks a facing within ±2
			// radians of targetAngle and starts the flame clip, and frame 140 stops the clip.
			if(stateFrame%period==40){
				
				angle = targetAngle-2+Common.Rnd(4f, this);
				GetComponent<Animation>().Play("enemybakerflame");
				Common.PlaySound("enemybakerfire");
			}
			if(stateFrame%period==140){
				GetComponent<Animation>().Stop();
			}
			// After cycle frame 180 the boss runs at 2× walkSpeed in a direction re-rolled every
			// 25 frames within ±2 radians. Before that it drifts at 0.3× within ±1.
			if(stateFrame%period>180){
				GetComponent<Animation>().Play(walkAnim);
				if(stateFrame%25==1){
					float angle2 = angle-2+Common.Rnd(4f,this);
					vel.x = Mathf.Sin(angle2)*walkSpeed*2;
					vel.z = Mathf.Cos(angle2)*walkSpeed*2;
				}
			}else{
				if(stateFrame%25==1){
					float angle2 = angle-1+Common.Rnd(2f,this);
					vel.x = Mathf.Sin(angle2)*walkSpeed*0.3f;
					vel.z = Mathf.Cos(angle2)*walkSpeed*0.3f;
				}
			}
			// Turning toward the target at only 0.016 per frame lets the target outpace the flame
			// sweep.
			targetAngle = Mathf.Atan2(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z);
			angle = Common.turnTo(angle, targetAngle, 0.016f);
			transform.eulerAngles = new Vector3(0,angle*180/(float)Mathf.PI,0);
					
			// Between cycle frames 90 and 180, every 4th frame emits a type 9 projectile 3 ahead
			// and 3.5 up. Its speed is 0.16 + (f-90)*0.012, capped at 0.25: f=93 gives 0.196, and
			// f=101 would give 0.292, so it becomes 0.25.
			if(stateFrame%period>90 && stateFrame%period<180 && stateFrame%4==1){
				Vector3 posFront = new Vector3(
					Mathf.Sin(angle)*3,
					3.5f,
					Mathf.Cos(angle)*3
				);
				GameObj shuriken = MapManager.GetInstance().spawnWeapon(this,pos+posFront, 9);
				shuriken.walkSpeed = 0.16f+(stateFrame%period-90)*0.012f;
				if(shuriken.walkSpeed >0.25f){
					shuriken.walkSpeed = 0.25f;
				}
				// Only projectiles spawned when stateFrame % 15 is 0 or 1 keep their
				// SphereCollider enabled.
				if(stateFrame%15>1){
					SphereCollider sc = shuriken.GetComponent<SphereCollider>();
					if(sc!=null){
						sc.enabled = false;
					}
				}
			}
			if(Common.FrameCount()>phaseFrame){
				setState(ENEMYBAKER+AIATTACK2);
				sendAction();
			}
		}else if(state == ENEMYBAKER+AIATTACK2){
				
			// Until it is within 1 of spawnPos the boss runs home at 3× walkSpeed. On arrival it
			// stops and faces startAngle + π.
			angle = Mathf.Atan2(spawnPos.x-pos.x, spawnPos.z-pos.z);
			vel.x = Mathf.Sin(angle)*(walkSpeed*3);
			vel.z = Mathf.Cos(angle)*(walkSpeed*3);
			int waitTime = 50;
			if(Common.getDist3(pos, spawnPos)<1){
				vel.x = vel.z = 0;
				angle = startAngle+(float)Mathf.PI;
				if(stateFrame<waitTime){
					GetComponent<Animation>().Stop();
				}
			}
			transform.eulerAngles = new Vector3(0,angle*180/(float)Mathf.PI,0);
			if(stateFrame<=waitTime){
				GetComponent<Animation>().Play(walkAnim);
			}
			// Frame 50 clears dataList, which records the cells already used in this drop
			// sequence, and starts the crate clip and sound.
			if(stateFrame==waitTime){
				vel.x = vel.z = 0;
				angle = startAngle+(float)Mathf.PI;
				dataList = new ArrayList();
				GetComponent<Animation>().Play("enemybakercrates");
				Common.PlayForcedSound("enemybakercrate");
			}
			
			// Drops happen every 10 frames from frame 70 to frame 250, giving 19 drops. Each try
			// picks a random cell within ±7 of the target, rounded to even coordinates. A cell is
			// accepted if its ground height is below -2.9 and its "x_z" key is unused. After 50
			// failed tries the last candidate is used anyway.
			if(stateFrame>=waitTime+20 && stateFrame<=waitTime+200 && stateFrame%10==0){
				Vector3 posTemp = Common.getRndPos(objLink);
				for(int k=0;k<50;k++){
					posTemp.x = targetObj.pos.x-7+Common.Rnd(14, this);
					posTemp.z = targetObj.pos.z-7+Common.Rnd(14, this);
					posTemp.x = Mathf.RoundToInt(posTemp.x/2)*2;
					posTemp.z = Mathf.RoundToInt(posTemp.z/2)*2;
					posTemp.y = Common.getGroundHeight4(posTemp, 1);
					if(posTemp.y<-2.9f && !dataList.Contains(posTemp.x+"_"+posTemp.z)){
						break;
					}
				}
				
				dataList.Add(posTemp.x+"_"+posTemp.z);
				// A marker from spawnList[7] is placed on the chosen cell at spawnPos.y, and the
				// type 11 weapon spawns 25 above the cell.
				GameObject target = Instantiate(MapManager.GetInstance().spawnList[7]) as GameObject;
				target.transform.position = new Vector3(posTemp.x, spawnPos.y, posTemp.z);
				target.GetComponent<Animation>().Play("target1idle");
				GameObj shuriken = MapManager.GetInstance().spawnWeapon(this,posTemp+Vector3.up*25, 11);
			}
			
			// After the last drop window the boss returns to walking, and entering from another
			// state starts a fresh 12*60-frame deadline.
			if(stateFrame>waitTime+200){
				setState(ENEMYBAKER);
			}
		}
	}
	
	void doSkeletonTurret1(){
		if(!targetObj || Common.getDist(targetObj.pos.x-pos.x, targetObj.pos.z-pos.z)>18){
			stateFrame=0;
			vel = Vector3.zero;
			return;
		}
		// Every 60 frames there is a 10 in 100 chance to spawn a type 1 weapon 1 above the enemy,
		// scaled 1.4 and moving at 0.07. No angle is assigned to it here.
		if(stateFrame%60==1){
			if(Common.Rnd(100, this)<10){
				GameObj shuriken = MapManager.GetInstance().spawnWeapon(this, pos+Vector3.up, 1);
				shuriken.transform.localScale = new Vector3(1.4f,1.4f,1.4f);
				shuriken.walkSpeed = 0.07f;
			}
		}
	}
}
