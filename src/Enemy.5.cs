using UnityEngine;

public partial class Enemy : Character {
	// === CHARACTERISTICS ====================
	void doSerpent()
	{
	if(Common.FrameCount() == spawnFrame+5) initFlash();
				
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>20)
		{
			vel=Vector3.zero;
			return;
		}
		// === WANDER AROUND ===============
		
		if(state==ENEMYSERPENT)
		{
			// Every 60 frames the local client claims ownership when it is the target, and only
			// the owner broadcasts the state.
			if(stateFrame%60==1)	
			{
				// set change target
				if(targetObj==Player.GetMyPlayer()) ownerID= Common.getMyPlayerID(); // since serpent is SERVER controlled, must set owner to local player to make game work
				
				if(ownerID==Common.getMyPlayerID()) sendAction();
			}
			
			if(stateFrame%60==1)	
			{
				int angleStep = 90;
				int r=Common.Rnd(100,this)	;
				// 20% turn left, 20% turn right, 60% head towards the target.
				if(r<20) targetAngle	=angle+angleStep*Mathf.PI/180;		
				else if(r<40) targetAngle	=angle-angleStep*Mathf.PI/180;
				else targetAngle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				
				// and snap!
				targetAngle=Mathf.RoundToInt(targetAngle/(angleStep*Mathf.PI/180))*angleStep*Mathf.PI/180;
				
				}
			
			// bounce on wall!	
			if((control.collisionFlags &  CollisionFlags.Sides) != 0 ) {
				// On a side hit the heading jumps by 18 degrees and the target is set to match,
				// then it is wrapped back once past 2*PI.
				targetAngle	= angle	+= Mathf.PI/10;
				if(targetAngle>Mathf.PI*2) targetAngle	= angle -= Mathf.PI*2;
				}
			
			angle = Common.turnTo(angle, targetAngle, 0.03f); // characters turn SLOWLY!	
			transform.eulerAngles= new Vector3(0,angle*180/Mathf.PI,0);
			
			vel.x=Mathf.Sin(angle)*walkSpeed; vel.z=Mathf.Cos(angle)*walkSpeed;
			vel.y=-0.1f; // drag down by gravity
			// PETS
			bool lastHead = false;
			for(int i=1; i<objPet.Length; i++)
			{
				// A missing segment marks every later live segment as a new head: it is turned
				// into an independent AIATTACK3 mover with 2 hp and unlinked from this chain.
				if(objPet[i]==null) lastHead = true; // if 1 is null, 2 becomes head
				if(objPet[i]!=null)
				{
					if(lastHead) 
					{
						objPet[i].GetComponent<CharacterController>().enabled = true; //SET head
						objPet[i].setState(ENEMYSERPENT+AIATTACK3);
						objPet[i].hp = 2;
						objPet[i]=null;
						// If segment 1 is the one promoted, the body has no segments left behind
						// the original head, so this enemy dies.
						if(i==1)	setState(dieState); // segment dead
					} else {
						// Each segment steers towards the one in front of it (index i-1), so the
						// chain follows the head in order.
						objPet[i].angle = Mathf.Atan2(objPet[i-1].pos.x-objPet[i].pos.x,objPet[i-1].pos.z-objPet[i].pos.z);
						objPet[i].transform.eulerAngles= new Vector3(0,objPet[i].angle*180/Mathf.PI,0);
						objPet[i].vel.x=Mathf.Sin(objPet[i].angle)*objPet[i].walkSpeed; 
						objPet[i].vel.z=Mathf.Cos(objPet[i].angle)*objPet[i].walkSpeed;
						// Vertical catch-up is only applied outside a band of one walkSpeed around
						// the leader's height.
						if(objPet[i].pos.y < objPet[i-1].pos.y - objPet[i].walkSpeed) objPet[i].vel.y = objPet[i].walkSpeed;
						if(objPet[i].pos.y > objPet[i-1].pos.y + objPet[i].walkSpeed) objPet[i].vel.y = -objPet[i].walkSpeed;	
						// Segments stop within 1.6 units of their leader so they do not pile into
						// it.
						if(Common.getDist3(objPet[i].pos,objPet[i-1].pos)<1.6) objPet[i].vel = Vector3.zero;
					}
				}
			}
		} 
		// Serpent head dies
		if(state == ENEMYSERPENT+AIDEATH)
		{
			// all other heads start spinning outwards
			for(int i=1; i<objPet.Length; i++)
			{
				if(objPet[i]!=null)
				{
					objPet[i].setState(ENEMYSERPENT+AIATTACK2);
					// Spreads the freed segments in a fan, 0.7 rad apart, starting 3 rad from the
					// head's heading.
					objPet[i].angle = angle-3+i*0.7f;
					objPet[i].vel.x=Mathf.Sin(objPet[i].angle)*0.12f; 
					objPet[i].vel.z=Mathf.Cos(objPet[i].angle)*0.12f;
				}
			}
			setState(S_DIE); // this body dies as well
		}
		// segment dies
		if(state == ENEMYSERPENT+AIATTACK2)
		{
			transform.eulerAngles= new Vector3(0,stateFrame*10,0);
			// Spinning segments are removed from the map after 120 frames.
			if(stateFrame>120) MapManager.GetInstance().removeObject(this);
			
		}
		
		if(state==ENEMYSERPENT+AIATTACK3)
		{
			if(stateFrame%60==1)	
			{
				// set change target
				if(targetObj==Player.GetMyPlayer()) ownerID= Common.getMyPlayerID(); // since serpent is SERVER controlled, must set owner to local player to make game work
				
				if(ownerID==Common.getMyPlayerID()) sendAction();
			}
			
			if(stateFrame%60==1)	
			{
				int angleStep = 90;
				int r=Common.Rnd(100,this)	;
				// Promoted heads turn more often than the main head: 35% left, 35% right, 30%
				// towards the target.
				if(r<35) targetAngle	=angle+angleStep*Mathf.PI/180;		
				else if(r<70) targetAngle	=angle-angleStep*Mathf.PI/180;
				else targetAngle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				
				// and snap!
				targetAngle=Mathf.RoundToInt(targetAngle/(angleStep*Mathf.PI/180))*angleStep*Mathf.PI/180;
				
				}
			
			// bounce on wall!	
			if((control.collisionFlags &  CollisionFlags.Sides) != 0 ) {
				targetAngle	= angle	+= Mathf.PI/10;
				if(targetAngle>Mathf.PI*2) targetAngle	= angle -= Mathf.PI*2;
				}
			
			angle = Common.turnTo(angle, targetAngle, 0.05f); // characters turn SLOWLY!	
			transform.eulerAngles= new Vector3(0,angle*180/Mathf.PI,0);
			
			vel.x=Mathf.Sin(angle)*walkSpeed; vel.z=Mathf.Cos(angle)*walkSpeed;
			vel.y=-0.1f; // drag down by gravity
		}
		
	}
	
	void doTreant()
	{
		if(state==ENEMYTREANT+AIATTACK1)
		{
			// The reveal runs on the first attack frame: face the target, destroy the linked
			// disguise object, show all meshes and play the intro.
			if(stateFrame==1)
			{
				angle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				transform.eulerAngles=new Vector3(0,angle*180/3.14159f,0);
				// remove barrel
				GameObject.Destroy(objLink);
				MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
				for(int i=0; i<meshRenderers.Length; i++) meshRenderers[i].enabled = true;
				GetComponent<Animation>().Play(skeleton+"intro");
				}
				
			if(stateFrame>50) setState(defaultState);
		}	
		// Runs after the reveal block so an attack already started keeps timing out even when the
		// target leaves the 11 unit range.
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>11)
		{
			vel=Vector3.zero;
			return;
		}
		// === WAIT BEFORE MOVING
		if(state==ENEMYTREANT+AIINTRO)
		{
			// Invincibility is pushed 60 frames ahead on every intro frame, so it lasts until one
			// second after the reveal.
			invFrame=Common.FrameCount()+60; // invincible during intro
			
			if(targetObj != null && Common.getDist3(pos,targetObj.pos)<5) 
			{
				// right on top of player, just attack straightaway!
				setState(ENEMYTREANT+AIATTACK1);	
				sendAction();
			}
		}
		// === WANDER AROUND ===============
		
		if(state==ENEMYTREANT)
		{
			if(stateFrame%90==1)	
			{
				// set change target
				if(targetObj==Player.GetMyPlayer()) ownerID= Common.getMyPlayerID(); // since serpent is SERVER controlled, must set owner to local player to make game work
				
				if(ownerID==Common.getMyPlayerID()) sendAction();
			}
			
			if(stateFrame%90==1)	
			{
				GetComponent<Animation>().Play(walkAnim);
				
				int angleStep = 90;
				targetAngle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				targetAngle=Mathf.RoundToInt(targetAngle/(angleStep*Mathf.PI/180))*angleStep*Mathf.PI/180;
				}
			// bounce off walls
			if((control.collisionFlags &  CollisionFlags.Sides) != 0 ) {
				targetAngle	= angle	+= Mathf.PI/10;
				if(targetAngle>Mathf.PI*2) targetAngle	= angle -= Mathf.PI*2;
				}
			
			angle = Common.turnTo(angle, targetAngle, 0.04f); // characters turn SLOWLY!	
			transform.eulerAngles= new Vector3(0,angle*180/Mathf.PI,0);
			
			vel.x=Mathf.Sin(angle)*walkSpeed; vel.z=Mathf.Cos(angle)*walkSpeed;
			vel.y=-0.1f; // drag down by gravity
			
			// The attack check runs only once every 30 frames, at frame 29 of each cycle.
			if(stateFrame%30==29 && Common.getDist3(pos,targetObj.pos)<7)
			{
				setState(ENEMYTREANT+AIATTACK2);
					
			}
		}
		// === ATTACK ========
		if(state==ENEMYTREANT+AIATTACK2)
		{
			if(stateFrame==1)	
			{
				GetComponent<Animation>().Play(skeleton+"attack"); angle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z); transform.eulerAngles=new Vector3(0,angle*180/3.14159f,0);}
				
			if(stateFrame>150) setState(defaultState);		
		}
	}
	
	
		void doBarker()
	{
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18)
		{
			vel=Vector3.zero;
			// Resetting stateFrame means the modulo timers restart from frame 1 when a target
			// comes back into range.
			stateFrame=0;
			return;
		}
		// === WANDER AROUND ===============
		
		if(state==ENEMYBARKER)
		{
			if(stateFrame%120==1)	
			{
				// set change target
				if(targetObj==Player.GetMyPlayer()) ownerID= Common.getMyPlayerID(); // since serpent is SERVER controlled, must set owner to local player to make game work
				
				if(ownerID==Common.getMyPlayerID()) sendAction();
			}
			
			if(stateFrame%90==1)	
			{
				GetComponent<Animation>().Play(walkAnim);
			
				int angleStep = 90;
				targetAngle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				targetAngle=Mathf.RoundToInt(targetAngle/(angleStep*Mathf.PI/180))*angleStep*Mathf.PI/180;
				// Rnd(2) gives a value in 0..2, so the heading is offset by -90 to +90 degrees
				// from the snapped direction.
				targetAngle	+= (-1+Common.Rnd(2f,this))*Mathf.PI/2;
				}
			
			float walkAmt = walkSpeed;
			
			// The velocity uses last frame's angle, since the turn is applied afterwards.
			vel.x=Mathf.Sin(angle)*walkAmt; vel.z=Mathf.Cos(angle)*walkAmt;
			vel.y=-0.2f; // drag down by gravity
			
			angle = Common.turnTo(angle, targetAngle, 0.02f); // characters turn SLOWLY!	
			transform.eulerAngles= new Vector3(0,angle*180/Mathf.PI,0);
			
			if(stateFrame%30==19 && Common.getDist3(pos,targetObj.pos)<5.5)
			{
				setState(ENEMYBARKER+AIATTACK1);
					
			}
		}
		// === ATTACK ========
		if(state==ENEMYBARKER+AIATTACK1)
		{
			if(stateFrame==1)	
			{
				GetComponent<Animation>().Play(skeleton+"attack"); 
				Common.PlaySound(name+"attack");
				}
			// The barker keeps tracking the target for the first 9 frames of the attack, then its
			// facing is locked.
			if(stateFrame<10) { angle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z); transform.eulerAngles=new Vector3(0,angle*180/3.14159f,0);}
			if(stateFrame>60) setState(defaultState);		
		}
	}
	void doDeath()
	{
		if (!targetObj || Common.getDist(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z)>18) 
		{
			stateFrame = 0;
			vel=Vector3.zero;
			return;
		}
		
		if(state==ENEMYDEATH)
		{
			if(stateFrame%120==1)	
			{
				// set change target
				if(targetObj==Player.GetMyPlayer()) ownerID= Common.getMyPlayerID(); // since serpent is SERVER controlled, must set owner to local player to make game work
				if(ownerID==Common.getMyPlayerID()) sendAction();
			}
			
			if(stateFrame%60==1)	
			{
				GetComponent<Animation>().Play(walkAnim);
				
				}
				
			// Steering is updated every 5 frames, with up to 0.8 rad of random error either side
			// of the target direction.
			if(stateFrame%5==1 )
			{
				// Speed is set to three times the target's walk speed unless crippleFrame marks it
				// as slowed.
				if(crippleFrame==0) walkSpeed = targetObj.walkSpeed*3; // check if not slowed down
				
				targetAngle=Mathf.Atan2(targetObj.pos.x-pos.x,targetObj.pos.z-pos.z);
				targetAngle+= -0.8f+Common.Rnd(1.6f,this);
					
				angle = Common.turnTo(angle, targetAngle, 0.1f); // characters turn SLOWLY!	
				vel.x=Mathf.Sin(angle)*walkSpeed; vel.z=Mathf.Cos(angle)*walkSpeed;
				transform.eulerAngles= new Vector3(0,angle*180/Mathf.PI,0);
			}
			
			// try to match player's height
			vel.y=0;
			// Climbs or sinks at 0.02 per frame towards the target's height, ignoring gravity.
			if(pos.y<targetObj.pos.y) vel.y= 0.02f;
			if(pos.y>targetObj.pos.y) vel.y= -0.02f;
			
			if(stateFrame%10==1 && Common.getDist3(pos,targetObj.pos)<4)
			{
				setState(ENEMYDEATH+AIATTACK1);
				// Both entering and leaving the charge are broadcast so other clients see the same
				// state.
				sendAction();
					
			}
		}
		// === CHARGE AT PLAYER ========
		if(state==ENEMYDEATH+AIATTACK1)
		{
			if(stateFrame==1)	
			{
				GetComponent<Animation>().Play(skeleton+"attack");
				}
			if(stateFrame>30) 
			{
				setState(defaultState);
				sendAction();
			}
			
			
		}
	}
}
