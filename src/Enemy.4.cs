/*
 * Runs the per-frame behaviour of several enemy kinds for the Enemy partial class. Each routine is
 * driven by state and by stateFrame, and timed actions fire when stateFrame modulo a period hits a
 * set value, so "%N==1" means the first frame of each cycle. Almost every routine first checks
 * that targetObj exists and is within a horizontal range of 13 to 40 units. If not, it zeroes
 * velocity and returns, and several also reset stateFrame so their cycle restarts when the target
 * comes back. Fields such as ownerID, phaseFrame, spawnID and spawnFrame carry over between
 * frames. sendAction is called on some state changes, and periodically when ownerID equals the
 * local player id. Projectiles and minions come from MapManager's spawnWeapon and spawnEnemy using
 * numeric kinds.
 */
using UnityEngine;

public partial class Enemy:Character{
	
	/// <summary>
	/// The intro branch runs before the range check, so it plays even with no target nearby. The
	/// other branches are a roaming and charging phase, a laser phase (AIATTACK1) and a minion
	/// phase (AIATTACK2).
	/// </summary>
	void doWormulon(){
		if(state==ENEMYWORMULON +AIINTRO){
			// Hides all six laser meshes (two lasers with three parts each) so they are only seen
			// during AIATTACK1.
			if(stateFrame==1){
				print("wormulon intro");
				Common.PlayForcedSound ("charwormulonbigintro");
				for(int i=1;i<=2;i++){
					for(int k=0;k<=2;k++){
						Transform part=transform.Find ("body/head/wormulonlaser"+i+"/wormulonlaser_"+k);
						part.gameObject.GetComponent<MeshRenderer> ().enabled=false;
					}
				}
				initEnemy();
				GameUI.setBoss(this,"WORMULON THE GR8");
				GetComponent<Animation>().Play (skeleton+"intro");
			}
			// Stopping on frame 2 leaves the intro animation halted until it is restarted at frame
			// 150.
			if(stateFrame==2){
				GetComponent<Animation>().Stop ();
			}
			if(stateFrame==150){
				GetComponent<Animation>().Play (skeleton+"intro");
			}
			// This is a shake: stateFrame%4 of 0 or 1 gives y=-1, and 2 or 3 gives y=-1.1.
			pos.y=(stateFrame%4<2)?(-1):-1.1f;
			transform.position=pos;
			// invFrame is renewed every intro frame, so it stays ahead of FrameCount until the
			// intro ends after frame 300.
			invFrame=Common.FrameCount()+2;
			if(stateFrame>300){
				setState(defaultState);
			}
		}else{
			// Resetting stateFrame means the next in-range frame re-runs the stateFrame==1 setup.
			if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>40){
				vel=Vector3.zero;
				stateFrame=0;
				GetComponent<Animation>().Stop ();
				return;
			}
			if(state==ENEMYWORMULON){
				vel.x=vel.z=0;
				vel.y=-0.2f;
				// The prevState check keeps a restart after losing the target from resetting the
				// phase timer; only a real entry sets the 1200-frame deadline.
				if(stateFrame==1&&prevState!=state){
					phaseFrame=Common.FrameCount()+1200;
				}
				// At phase entry n = 900 + FC - (FC + 1200) = -300, and it reaches 900 when the
				// phase ends. So the charge attacks gated by n<540 are possible only during the
				// first 840 frames of the phase.
				int n=900+Common.FrameCount()-phaseFrame;
				// This runs on every restart as well as on entry, turning off the laser meshes and
				// colliders left over from AIATTACK1.
				if(stateFrame==1){
					for(int i=1;i<=2;i++){
						for(int k=0;k<=2;k++){
							Transform part=transform.Find ("body/head/wormulonlaser"+i+"/wormulonlaser_"+k);
							part.gameObject.GetComponent<MeshRenderer> ().enabled=false;
							if(part.GetComponent<SphereCollider>()!=null){
								part.GetComponent<SphereCollider>().enabled=false;
							}
						}
					}
				}
				// Every 300 frames this client takes ownership if the target is its own player,
				// and the owner broadcasts.
				if(stateFrame%300==1){
					if(targetObj==Player.GetMyPlayer()){
						ownerID=Common.getMyPlayerID();
					}
					if(ownerID==Common.getMyPlayerID()){
						sendAction ();
					}
				}
				// The first 150 frames of each 300-frame cycle are a charge; the rest, and every
				// cycle once n reaches 540, are roaming.
				if(stateFrame%300<150 &&n<540){
					if(stateFrame%300==1){
						angle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
						// The facing is jittered around the target direction so the charge does
						// not aim exactly at the target.
						angle+=-0.5f + Common.Rnd (1.0f, this);
						transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
						GetComponent<Animation>().Play (skeleton+"attack");
						Common.PlayForcedSound ("charwormuloncharge");
						// The shoulder hitboxes are active only from cycle frame 1 to 90.
						Transform part=transform.Find("body/leftshoulder/");
						part.GetComponentInChildren<SphereCollider>().enabled=true;
						part=transform.Find("body/rightshoulder/");
						part.GetComponentInChildren<SphereCollider>().enabled=true;
					}
					if(stateFrame%300==90){
						Transform part=transform.Find("body/leftshoulder/");
						part.GetComponentInChildren<SphereCollider>().enabled=false;
						part=transform.Find("body/rightshoulder/");
						part.GetComponentInChildren<SphereCollider>().enabled=false;
					}
				}else{
					// Every 60 frames a new wander point is picked near spawnPos, offset by -15
					// plus Common.Rnd(30) on each axis.
					if(stateFrame%60==1){
						targetPos=spawnPos;
						targetPos.x+=-15+Common.Rnd (30, this);
						targetPos.z+=-15+Common.Rnd (30, this);
					}
					angle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
					transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
					pos.y=(-1);
					// vel.x and vel.z were zeroed above, so an axis already exactly at targetPos
					// gets no movement; otherwise it moves at full walkSpeed, with no dead zone.
					if(pos.x<targetPos.x){
						vel.x=walkSpeed;
					}
					if(pos.x>targetPos.x){
						vel.x=(-walkSpeed);
					}
					if(pos.z<targetPos.z){
						vel.z=walkSpeed;
					}
					if(pos.z>targetPos.z){
						vel.z=(-walkSpeed);
					}
					GetComponent<Animation>().Play (skeleton+"idle");
				}
				// For negative n, C# remainders are never 1, so firing starts at n=0. Shots fire
				// at n=1 and 31, then 601 and 631; each shot offsets the angle by -1, or +1 on
				// frames where stateFrame%60==1.
				if(n%600<50&&(n%30==1)){
					GameObj gameObj=MapManager.GetInstance().spawnWeapon(this, pos+Vector3.up*1.2f, 13);
					gameObj.angle=angle-1;
					if(stateFrame%60==1){
						gameObj.angle=angle+1;
					}
				}
				// After 1200 frames from entry, the boss switches to the laser attack.
				if(Common.FrameCount()>phaseFrame){
					setState(ENEMYWORMULON+AIATTACK1);
					sendAction();
				}
			}else if(state==ENEMYWORMULON +AIATTACK1){
				// Both laser end points start 5 units in front of the boss at y=0.
				if(stateFrame==1){
					vel.x=vel.z=0;
					Common.PlayForcedSound("charwormuloncombo");
					angle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
					for(int i=1;i<=2;i++){
						Transform part=transform.Find ("body/head/wormulonlaser"+i+"/wormulonlaser_2");
						part.position=new Vector3(pos.x+Mathf.Sin (angle)*5,0,pos.z+Mathf.Cos (angle)*5);
					}
				}
				// The _0 parts are shown and spun 50 degrees per frame for the whole attack.
				for(int i=1;i<=2;i++){
					Transform part=transform.Find ("body/head/wormulonlaser"+i+"/wormulonlaser_0");
					part.gameObject.GetComponent<MeshRenderer> ().enabled=true;
					part.eulerAngles=new Vector3(0,stateFrame*50,0);
				}
				// This fires at frames 80 and 380, each time spawning two kind-10 minions at
				// random points from objLink and objLink2. The minions get 20 frames of invFrame,
				// and spawnID grows so every generated id differs.
				if(stateFrame%300==80){
					Vector3 p1=Common.getRndPos(objLink);
					GameObj enemy=MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID, 10, p1.x, p1.z);
					if(enemy){
						enemy.invFrame=Common.FrameCount()+20;
					}
					spawnID++;
					p1=Common.getRndPos(objLink2);
					enemy=MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID, 10, p1.x, p1.z);
					if(enemy){
						enemy.invFrame=Common.FrameCount()+20;
					}
					spawnID++;
				}
				// After 30 frames the boss turns toward the target in steps of 0.002. Each beam
				// end, snapped to the ground height sampled 10 units above it, chases the target
				// at 2.2 times the target's walkSpeed.
				if(stateFrame>30){
					targetAngle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
					angle=Common.turnTo (angle, targetAngle,0.002f);
					transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
					for(int i=1;i<=2;i++){
						Transform part=transform.Find ("body/head/wormulonlaser"+i+"/wormulonlaser_2");
						part.gameObject.GetComponent<MeshRenderer> ().enabled=true;
						part.eulerAngles=new Vector3(0,stateFrame*50,0);
						Vector3 p1=part.position;
						p1.y=Common.getGroundHeight(p1+Vector3.up*10);
						float a=Mathf.Atan2 (targetObj.pos.x-p1.x,targetObj.pos.z-p1.z);
						float speed=targetObj.walkSpeed*2.2f;
						p1.x+=Mathf.Sin (a)*speed;
						p1.z+=Mathf.Cos (a)*speed;
						if(part.GetComponent<SphereCollider>()!=null){
							part.GetComponent<SphereCollider>().enabled=true;
						}
						part.position=p1;
						// The _1 part stretches between the end point and itself. rad1 is the yaw,
						// and rad2 is the angle from vertical, since Atan2 takes the horizontal
						// distance first. Its y scale is the 3D length divided by 10, so a 20-unit
						// beam gets 2; x and z flicker randomly.
						Transform part2=transform.Find ("body/head/wormulonlaser"+i+"/wormulonlaser_1");
						float dH=Common.getDist (part.position.x-part2.position.x,part.position.z-part2.position.z);
						float rad1=Mathf.Atan2 (part.position.x-part2.position.x,part.position.z-part2.position.z);
						float rad2=Mathf.Atan2 (dH,part.position.y-part2.position.y);

						part2.localScale=new Vector3(0.5f+Common.RndReal(1),Common.getDist3(part.position,part2.position)/10,0.5f+Common.RndReal(1));
						part2.gameObject.GetComponent<MeshRenderer> ().enabled=true;
						part2.eulerAngles=new Vector3(rad2/3.1415927f*180,rad1/3.1415927f*180,0);
					}
				}
				// The laser lasts 480 frames, then the boss returns to defaultState.
				if(stateFrame>480){
					setState(defaultState);
					sendAction();
				}
			}
			// Every 120 frames (frames 1, 121, 241) a kind-9 minion spawns at each of objLink3 and
			// objLink4, scaled to 1.2 and briefly invulnerable, until frame 300 ends the phase.
			if(state==ENEMYWORMULON +AIATTACK2){
				if(stateFrame%120==1){
					Vector3 p1=objLink3.transform.position;
					Vector3 p2=objLink4.transform.position;
					GameObj enemy=MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID, 9, p1.x, p1.z);
					if(enemy){
						enemy.angle=angle-1;
						if(stateFrame%60==1){
							enemy.angle=angle+1;
						}
						enemy.invFrame=Common.FrameCount()+20;
						enemy.transform.localScale=new Vector3(1.2f,1.2f,1.2f);
					}
					spawnID++;
					enemy=MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID, 9, p2.x, p2.z);
					if(enemy){
						enemy.angle=angle-1;
						if(stateFrame%60==1){
							enemy.angle=angle+1;
						}
						enemy.invFrame=Common.FrameCount()+20;
						enemy.transform.localScale=new Vector3(1.2f,1.2f,1.2f);
					}
					spawnID++;
				}
				if(stateFrame>300){
					setState(defaultState);
					sendAction();
				}
			}
		}
	}
	/// <summary>
	/// invFrame is renewed every in-range frame, and the turret strafes across its fixed facing. If
	/// |sin(angle)| &lt; 0.1 it faces along z and moves only in x toward a point within about 5
	/// units of the target; otherwise it moves in z.
	/// </summary>
	void doTurretWall1(){
		if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18){
			vel=Vector3.zero;
			stateFrame=0;
			return;
		}
		invFrame=Common.FrameCount()+10;
		if(stateFrame%120==1){
			if(targetObj==Player.GetMyPlayer()){
				ownerID=Common.getMyPlayerID();
			}
			if(ownerID==Common.getMyPlayerID()){
				sendAction();
			}
		}
		if(stateFrame%60==1){
			targetPos=pos;
			if(Mathf.Abs (Mathf.Sin(angle))<0.1f){
				targetPos.x=targetObj.pos.x-5+Common.Rnd (10);
			}else{
				targetPos.z=targetObj.pos.z-5+Common.Rnd (10);
			}
			// With damping of 0.7 and +/-0.1 added per frame, speed settles near 0.1/(1-0.7) ≈
			// 0.33. The 1-unit dead zone stops jitter around targetPos.
			velDamp=new Vector3(0.7f,0f,0.7f);
			transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
		}
		vel.y=0;
		pos.y=spawnPos.y;
		if(pos.x+1<targetPos.x){
			vel.x+=0.1f;
		}
		if(pos.x-1>targetPos.x){
			vel.x-=0.1f;
		}
		if(pos.z+1<targetPos.z){
			vel.z+=0.1f;
		}
		if(pos.z-1>targetPos.z){
			vel.z-=0.1f;
		}
		// At cycle frame 20 of every 40, it fires 80% of the time: three shots at angle-0.8, angle
		// and angle+0.8.
		if(stateFrame%40==20 &&Common.Rnd (100, this)<80){
			Common.PlaySound("turret2");
			for(int i=(-1);i<=1;i++){
				float AI=angle+i*0.8f;
				GameObj gameObj=MapManager.GetInstance().spawnWeapon(this, pos, 1);
				gameObj.transform.localScale=new Vector3(1.2f,1.5f,1.2f);
				gameObj.angle=AI;
			}
		}
	}
	void doEnemySlime(){
		// The death state skips the range check, so a dying slime always splits.
		if(state!=ENEMYSLIME+AIDEATH && (!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18)){
			vel=Vector3.zero;
			stateFrame=0;
			return;
		}
		if(state==ENEMYSLIME){
			if(stateFrame==1){
				float halfPi=3.1415927f/2;
				// Snaps the heading to a quarter-turn and adds 0.6 so it moves diagonally. For
				// example, angle 2.0 floors to 1×π/2, which gives 2.17.
				angle = 0.6f+Mathf.FloorToInt (angle / halfPi) * halfPi;
				vel.x = Mathf.Sin (angle) * walkSpeed;
				vel.z = Mathf.Cos (angle) * walkSpeed;
				vel.y = -0.2f;
			}
			// If an axis did not change since oldPos, the slime is taken to be blocked on that
			// axis and reverses that velocity component.
			if(pos.x==oldPos.x){
				vel.x*=(-1);
			}
			if(pos.z==oldPos.z){
				vel.z*=(-1);
			}
			transform.eulerAngles=new Vector3(0,pos.x*20,0);
		}
		if(state==ENEMYSLIME+AIDEATH){
			for(int i=(-1);i<=1;i++){
				spawnID++;
				// Each child is 0.52 of the parent's scale and spawns only above 0.2. So scale 1
				// gives 0.52, then 0.27, then 0.14, which stops: two generations of splits.
				float sc = transform.localScale.y * 0.52f;
				if(sc>0.2f){
					// The three children sit at x offsets -0.8, 0 and +0.8, facing -90, 0 and +90
					// degrees.
					GameObj enemy=MapManager.GetInstance().spawnEnemy(objectID+"c"+spawnID, 22, pos.x+i*0.8f, pos.z);
					if(enemy){
						enemy.transform.eulerAngles=new Vector3(0,i*90,0);
						enemy.angle=i*3.1415927f/2;
						enemy.invFrame=Common.FrameCount()+40;
						enemy.transform.localScale=new Vector3(sc,sc,sc);
					}
				}
			}
			setState(S_DIE);
		}
	}
	void doEnemyKnight(){
		// stateFrame is not reset here, so the knight's wait keeps its count while the target is
		// away.
		if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18){
			vel=Vector3.zero;
			return;
		}
		if(state==ENEMYKNIGHT){
			if(stateFrame==1){
				// For example, if Rnd returns 2, the knight waits 95 frames. animID toggles on
				// each wait between 0 and 1 (when it starts as either), so the sword weapon kind
				// alternates between 17 and 18.
				endFrame = 15+Common.Rnd (4, this)*40;
				animID=1-animID;
			}
			if(stateFrame>endFrame){
				setState(ENEMYKNIGHT+AIATTACK1);
				sendAction();
			}
		}
		if(state==ENEMYKNIGHT+AIATTACK1){
			if(stateFrame==1){
				GetComponent<Animation>().Play (skeleton+"shoot");
			}
			// The sword projectile spawns at frame 27 of the swing animation, from the sword's
			// current position.
			if(stateFrame==27){
				Transform part=transform.Find("knightbody/knightleftshoulder/knightleftarm/sword");
				GameObj gameObj=MapManager.GetInstance().spawnWeapon(this, part.position, 17+animID);
				gameObj.angle=angle;
			}
			if(stateFrame>30){
				setState(defaultState);
			}
		}
	}
	void doEnemyShmeenus(){
		if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>35){
			vel=Vector3.zero;
			targetPos=pos;
			return;
		}
		if(state==ENEMYSHMEENUS){
			if(stateFrame%180==1){
				float AI=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				float halfPi=3.1415927f/2;
				// The facing snaps to the nearest quarter-turn toward the target. For example, 1.0
				// rad / (π/2) = 0.64 rounds to 1, giving 1.57 rad.
				angle=AI=Mathf.RoundToInt (AI/halfPi)*halfPi;
				transform.eulerAngles=new Vector3(0,AI*180/3.1415927f,0);
				if(targetObj==Player.GetMyPlayer()){
					ownerID=Common.getMyPlayerID();
				}
				if(ownerID==Common.getMyPlayerID()){
					sendAction();
				}
			}
			if(stateFrame%60==1){
				GetComponent<Animation>().Play (skeleton+"walk");
				targetPos=pos;
				// Same axis-strafing scheme as doTurretWall1, with half the acceleration (0.05 per
				// frame).
				if(Mathf.Abs (Mathf.Sin(angle))<0.1f){
					targetPos.x=targetObj.pos.x-5+Common.Rnd (11);
				}else{
					targetPos.z=targetObj.pos.z-5+Common.Rnd (11);
				}
				velDamp=new Vector3(0.7f,0f,0.7f);
				transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
			}
			vel.y=0;
			pos.y=spawnPos.y;
			if(pos.x+1<targetPos.x){
				vel.x+=0.05f;
			}
			if(pos.x-1>targetPos.x){
				vel.x-=0.05f;
			}
			if(pos.z+1<targetPos.z){
				vel.z+=0.05f;
			}
			if(pos.z-1>targetPos.z){
				vel.z-=0.05f;
			}
			if(stateFrame%240==100){
				GetComponent<Animation>().Play (skeleton+"shoot");
			}
			// Ten frames after the shoot animation starts, a jittered, slow, long-lived projectile
			// (speed 0.07, endFrame 500) leaves the left arm.
			if(stateFrame%240==110){
				Transform part=transform.Find ("body/leftshoulder/leftarm");
				float _angle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				_angle+=-0.5f + Common.Rnd (1.0f, this);
				GameObj gameObj=MapManager.GetInstance().spawnWeapon(this, part.position, 19);
				gameObj.transform.localScale=new Vector3(1.2f,1.5f,1.2f);
				gameObj.angle=_angle;
				gameObj.walkSpeed=0.07f;
				gameObj.endFrame=500;
			}
		}
	}
	void doEnemyGnome(){
		if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18){
			vel=Vector3.zero;
			// While the target is away, spawnFrame advances with the frame count, so time out of
			// range does not count toward the 1200-frame lifetime below.
			spawnFrame++;
			return;
		}
		if(state==ENEMYGNOME){
			// Each 100-frame cycle walks in a random direction for 50 frames, then idles for 50.
			if(stateFrame%100==1){
				if(ownerID==Common.getMyPlayerID()){
					sendAction();
				}
				angle=Common.Rnd (6.2f,this);
				vel.x=Mathf.Sin (angle)*walkSpeed;
				vel.z=Mathf.Cos (angle)*walkSpeed;
				vel.y=-0.2f;
				velDamp=new Vector3(0.98f,1,0.98f);
				GetComponent<Animation>().Play (name+"walk");
				transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
			}
			if(stateFrame%100==50){
				vel=Vector3.zero;
				GetComponent<Animation>().Play (name+"idle");
			}
			// A side collision turns the gnome a quarter-turn and keeps it walking.
			if((control.collisionFlags&CollisionFlags.Sides)!=0){
				angle+=3.1415927f/2;
				vel.x=Mathf.Sin (angle)*walkSpeed;
				vel.z=Mathf.Cos (angle)*walkSpeed;
				transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
			}
			// Losing more than 2 HP costs 10 max HP and refills hp to the new max. For example,
			// from 200 the third such hit reaches 170 and the gnome dies; an age past 1200 frames
			// since spawnFrame also kills it.
			if(hp<maxHP-2){
				hp=maxHP-=10;
				if(maxHP<=170 || Common.FrameCount()>spawnFrame+1200){
					Common.PlayForcedSound("boom1");
					setState(S_DIE);
					sendAction();
				}else{
					setState(ENEMYGNOME+AIHURT);
					sendAction();
				}
			}
		}
		// The hurt hop uses upward velocity under its own gravity, drops a random item, and holds
		// invFrame. It ends once 30 frames have passed and the gnome is on the ground.
		if(state==ENEMYGNOME+AIHURT){
			if(stateFrame==1){
				Common.PlayDieSound(name+"hurt");
				GetComponent<Animation>().Play (name+"hurt");
				angle=Common.Rnd (6.2f,this);
				vel.y=0.15f;
				vel.x=Mathf.Sin (angle)*-0.08f;
				vel.z=Mathf.Cos (angle)*-0.08f;
				transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
				velDamp.y=1;
				grav.y=-0.01f;
				MapManager.GetInstance().spawnRndItem(pos,this);
			}
			invFrame=Common.FrameCount()+30;
			if(stateFrame>30 && (control.collisionFlags&CollisionFlags.Below)!=0){
				setState(defaultState);
			}
		}
	}
	void doHunter(){
		if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18){
			stateFrame=0;
			vel=Vector3.zero;
			return;
		}
		if(stateFrame%20==1){
			GetComponent<Animation>().Play (skeleton+"walk");
			targetAngle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			// Every 20 frames the hunter re-aims. 20% of the time it calls turnTo with a negative
			// step, otherwise with 0.8.
			if(Common.Rnd (100, this)<20){
				angle=Common.turnTo (angle, targetAngle,-0.9f);
			}else{
				angle=Common.turnTo (angle, targetAngle,0.8f);
			}
			vel.x=Mathf.Sin (angle)*walkSpeed;
			vel.z=Mathf.Cos (angle)*walkSpeed;
			transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
		}
		// It fires at cycle frames 20, 50 and 80 of each 200. Aim snaps to the nearest multiple of
		// π/4, so shots travel in one of eight directions.
		if(stateFrame%200==20 ||stateFrame%200==50||stateFrame%200==80){
			float halfPi=3.1415927f/4;
			float _angle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			_angle=Mathf.RoundToInt (_angle/halfPi)*halfPi;
			GameObj gameObj=MapManager.GetInstance().spawnWeapon(this, pos, 1);
			gameObj.angle=_angle;
			gameObj.walkSpeed=0.14f;
		}
		vel.y=0;
		// It hovers between 1 and 1.5 units above the target's height.
		if(pos.y<targetObj.pos.y+1){
			vel.y=0.020f;
		}
		if(pos.y>targetObj.pos.y+1.5f){
			vel.y=(-0.020f);
		}
	}
	void doWizard(){
		if(!targetObj ||Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>13){
			vel=Vector3.zero;
			stateFrame=0;
			GetComponent<Animation>().Stop ();
			return;
		}
		if(state==ENEMYWIZARD){
			if(stateFrame==1&&prevState!=state){
				phaseFrame=Common.FrameCount()+1200;
			}
			int n=1200+Common.FrameCount()-phaseFrame;
			if(stateFrame%180==1){
				if(targetObj==Player.GetMyPlayer()){
					ownerID=Common.getMyPlayerID();
				}
				if(ownerID==Common.getMyPlayerID()){
					sendAction();
				}
			}
			if(stateFrame%30==1){
				GetComponent<Animation>().Play (walkAnim);
				// The angle points from the target toward the wizard, jittered by up to 2 rad
				// either way. targetPos lies 6 + Rnd(3) units out along it, so the wizard stays on
				// its own side of the target.
				float _angle=Mathf.Atan2 (pos.x-targetObj.pos.x,pos.z-targetObj.pos.z);
				_angle+=-2 + Common.Rnd (4f, this);
				targetPos=targetObj.pos;
				float dist=6+Common.Rnd (3f);
				targetPos.x+=Mathf.Sin (_angle)*dist;
				targetPos.z+=Mathf.Cos (_angle)*dist;
			}
			float speed=walkSpeed;
			// Velocity is rebuilt every frame, so an axis within one step of targetPos gets no
			// horizontal speed, which avoids overshooting back and forth.
			vel=Vector3.down*0.4f;
			// Speed doubles for the last 30 frames (90 to 119) of each 120-frame cycle.
			if(stateFrame%120>=90){
				speed=walkSpeed*2;
			}
			if(pos.x<targetPos.x-speed){
				vel.x=(speed);
			}
			if(pos.x>targetPos.x+speed){
				vel.x=(-speed);
			}
			if(pos.z<targetPos.z-speed){
				vel.z=(speed);
			}
			if(pos.z>targetPos.z+speed){
				vel.z=(-speed);
			}
			angle=Mathf.Atan2 (targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
			transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
			if(stateFrame%180==30){
				GetComponent<Animation>().Play (skeleton+"shoot");
			}
			// Fifteen frames after the shoot animation starts, the wizard turns by a random offset
			// and fires a kind-15 projectile from its weapon, with a random speed starting at
			// 0.11.
			if(stateFrame%180==45){
				angle+=-0.6f + Common.Rnd (1.2f, this);
				transform.eulerAngles=new Vector3(0,angle*180/3.1415927f,0);
				Transform part=transform.Find ("Cube_002/rightshoulder_001/weapon");
				GameObj gameObj=MapManager.GetInstance().spawnWeapon(this, part.position, 15);
				gameObj.walkSpeed=0.11f+Common.Rnd (0.11f,this);
			}
		}
	}
}
