using UnityEngine;		  
#if SteamVersion
	using Steamworks;
#endif
public partial class Enemy : Character
{

	private void doGogamel ()
	{

		if (state == ENEMYGOGAMEL + AIINTRO) {
			
			if (stateFrame == 1) {
				angle = Mathf.PI;
				transform.eulerAngles = new Vector3 (0, 180, 0);
			}
			for (int i = 0; i < 4; i++)
				objPet [i].invFrame = Common.FrameCount () + 10;
			if (stateFrame > 180) {
				print ("gogamel intro end");
				Common.PlayForcedSound ("enemygogamelintro");
				setState (defaultState);
			}
		}


		if (targetObj == null || Common.getDist (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 40) {
			vel = Vector3.zero;
			stateFrame = 0;
			return;
		}

			

		GameObj w;
		Transform spawner;
		float spawnAngle;


		float collisionSpeed = 0.12F;
		float weaponSpeed = 0.15F;

		if (stateFrame > 100 && stateFrame < 200 && stateFrame % 25 == 1) {
			if (state == ENEMYGOGAMEL || state == ENEMYGOGAMEL + AIATTACK2) {
				spawnID++;
				if (objPet [3] != null && objPet [3].hp > 0) {
					spawner = objPet [3].transform.Find ("spawner");
					spawnAngle = spawner.eulerAngles.y / 180 * Mathf.PI;
					spawnAngle += -1 + Common.Rnd (2F, this);
					GameObj minion = MapManager.GetInstance ().spawnEnemy (objectID + "c" + spawnID, 30, spawner.position.x, spawner.position.z);
					minion.angle = spawnAngle;
				}
			}
		}
		if (stateFrame > 100 && stateFrame < 200 && stateFrame % 25 == 1) {
			if (state == ENEMYGOGAMEL || state == ENEMYGOGAMEL + AIATTACK2) {
				spawnID++;
				if (objPet [0] != null && objPet [0].hp > 0) {
					spawner = objPet [0].transform.Find ("spawner");
					spawnAngle = spawner.eulerAngles.y / 180 * Mathf.PI;
					spawnAngle += -1 + Common.Rnd (2F, this);
					GameObj minion = MapManager.GetInstance ().spawnEnemy (objectID + "c" + spawnID, 30, spawner.position.x, spawner.position.z);
					minion.angle = spawnAngle;
				}
			}
		}

		if (state == ENEMYGOGAMEL + AIINTRO) {
		
		}
		else
		{
			if (stateFrame == 1)
				Common.PlayForcedSound ("enemygogamelshoot");

			if (stateFrame < 100 && stateFrame % 10 == 1 && objPet [1] != null && objPet [1].hp > 0) {
				
				spawner = objPet [1].transform.Find ("spawner");
				w = MapManager.GetInstance ().spawnWeapon (this, spawner.position, 1);
				spawnAngle = spawner.eulerAngles.y / 180 * Mathf.PI;
				spawnAngle += -1 + Common.Rnd (2F, this);
				w.angle = spawnAngle;
				w.walkSpeed = weaponSpeed;
			}
			if (stateFrame == 100)
				Common.PlayForcedSound ("enemygogamelshoot");

			if (stateFrame > 100 && stateFrame < 200 && stateFrame % 10 == 1 && objPet [2] != null && objPet [2].hp > 0) {
				
				spawner = objPet [2].transform.Find ("spawner");
				w = MapManager.GetInstance ().spawnWeapon (this, spawner.position, 1);
				spawnAngle = spawner.eulerAngles.y / 180 * Mathf.PI;
				spawnAngle += -1 + Common.Rnd (2F, this);
				w.angle = spawnAngle;
				w.walkSpeed = weaponSpeed;
			}
			if (stateFrame == 200)
				Common.PlayForcedSound ("enemygogamelshoot");

			if (stateFrame > 200 && stateFrame < 300 && stateFrame % 10 == 1 && objPet [3] != null && objPet [3].hp > 0) {
				
				spawner = objPet [3].transform.Find ("spawner2");
				w = MapManager.GetInstance ().spawnWeapon (this, spawner.position, 1);
				spawnAngle = spawner.eulerAngles.y / 180 * Mathf.PI;
				spawnAngle += -1 + Common.Rnd (2F, this);
				w.angle = spawnAngle;
				w.walkSpeed = weaponSpeed;
			}
			if (stateFrame == 300)
				Common.PlayForcedSound ("enemygogamelshoot");

			if (stateFrame > 300 && stateFrame < 400 && stateFrame % 10 == 1 && objPet [0] != null && objPet [0].hp > 0) {
				
				spawner = objPet [0].transform.Find ("spawner");
				w = MapManager.GetInstance ().spawnWeapon (this, spawner.position, 1);
				spawnAngle = spawner.eulerAngles.y / 180 * Mathf.PI;
				spawnAngle += -1 + Common.Rnd (2F, this);
				w.angle = spawnAngle;
				w.walkSpeed = weaponSpeed;
			}

		}




		if (state == ENEMYGOGAMEL) {
			invFrame = Common.FrameCount () + 60;
			if (stateFrame == 1) {

				for (int i = 0; i < 4; i++) {
					if (objPet [i])
						GameUI.setBoss (objPet [i], "GOGAMEL");
				}
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (1F, 1F, -2F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -1F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-1, 1F, -2F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 1F);

			}
			if (stateFrame == 60) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (9F, 1F, -2F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (8F, 1F, -1F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (7, 1F, -2F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (8, 1F, 1F);
				
			}
			if (stateFrame == 120) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (-7F, 1F, -2F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (-8F, 1F, -1F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-9, 1F, -2F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (-8, 1F, 1F);
			}
			if (stateFrame == 240) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (1F, 1F, -2F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -1F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-1, 1F, -2F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 1F);
			}

			if (stateFrame == 300) {
				setState (ENEMYGOGAMEL + AIATTACK1);
				sendAction ();
			}
		}
		
		if (state == ENEMYGOGAMEL + AIATTACK1) {
			if (stateFrame == 1) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (1F, 1F, -6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-1, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 5F);
				
			}
			if (stateFrame == 60) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (9F, 1F, -6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (8F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (7, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (-8, 1F, 5F);

			}
			if (stateFrame == 120) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (-7F, 1F, -6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (-8F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-9, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (8, 1F, 5F);

			}
			if (stateFrame == 240) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (9F, 1F, -5F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-7, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 5F);
			}
			if (stateFrame == 300) {
				setState (ENEMYGOGAMEL + AIATTACK2);
				sendAction ();
			}
		}
		if (state == ENEMYGOGAMEL + AIATTACK2) {
			if (stateFrame == 1) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (7F, 1F, 6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (8F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-7, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (-8, 1F, 5F);

			}
			if (stateFrame == 120) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (-10F, 1F, 6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (8F, 1F, 6F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (9, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (-8, 1F, -6F);

			}
			if (stateFrame == 240) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (7F, 1F, 6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (8F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-7, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (-8, 1F, 5F);
			}

			if (stateFrame == 360) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (8F, 1F, -5F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-7, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 5F);
			}
			if (stateFrame == 480) {
				setState (ENEMYGOGAMEL + AIATTACK3);
				sendAction ();
			}
		}
		if (state == ENEMYGOGAMEL + AIATTACK3) {
			if (stateFrame == 1) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (-7F, 1F, -5F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (-8F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-9, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (8, 1F, 5F);

			}
			if (stateFrame == 120) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (1F, 1F, -6F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -5F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-1, 1F, -6F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 5F);

			}
			if (stateFrame == 180) {
				if (objPet [0] != null)
					objPet [0].targetPos = new Vector3 (1F, 1F, -2F);
				if (objPet [1] != null)
					objPet [1].targetPos = new Vector3 (0F, 1F, -1F);
				if (objPet [2] != null)
					objPet [2].targetPos = new Vector3 (-1, 1F, -2F);
				if (objPet [3] != null)
					objPet [3].targetPos = new Vector3 (0, 1F, 1F);
			}
			if (stateFrame == 240) {
				setState (ENEMYGOGAMEL);
				sendAction ();
			}
			
		}

		if (state != ENEMYGOGAMEL + AIINTRO) {

			for (int i = 0; i < 4; i++) {
				if (objPet [i] != null && objPet [i].hp > 0) {
					Vector3 pos2 = pos;
					pos2.x += Mathf.Sin (angle) * objPet [i].targetPos.z;
					pos2.z += Mathf.Cos (angle) * objPet [i].targetPos.z;
					pos2.x += Mathf.Sin (angle + Mathf.PI / 2) * objPet [i].targetPos.x;
					pos2.z += Mathf.Cos (angle + Mathf.PI / 2) * objPet [i].targetPos.x;
					if (objPet [i].pos.x < pos2.x)
						objPet [i].pos.x += collisionSpeed;
					if (objPet [i].pos.x > pos2.x)
						objPet [i].pos.x -= collisionSpeed;
					if (objPet [i].pos.z < pos2.z)
						objPet [i].pos.z += collisionSpeed;
					if (objPet [i].pos.z > pos2.z)
						objPet [i].pos.z -= collisionSpeed;
					objPet [i].pos.y = pos2.y = pos.y + objPet [i].targetPos.y;
					if (Common.getDist3 (objPet [i].pos, pos2) < collisionSpeed)
						objPet [i].pos = pos2;

					objPet [i].transform.position = objPet [i].pos;
				}
			}
			if (GameUI.bossList.Count > 0 && GameUI.getBossHP () <= 0 && state != dieState) {
				setState (dieState);
			}
		}


		if (state == ENEMYGOGAMEL + AIDEATH) {
		}
	}

	void doCrab(){
		if (targetObj == null || Common.getDist (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 18) {
					stateFrame = 0;
					vel = Vector3.zero;
					return;
				}

		if (state == ENEMYCRAB + AIINTRO) {
					
			if (stateFrame == 1) {
						
				vel.y = 0.2F;
				grav.y = -0.02F;
				float speed = 0.05F + Common.Rnd (0.12F, this);
				vel.x = Mathf.Sin (angle) * speed;
				vel.z = Mathf.Cos (angle) * speed;
			}
			bool collision = ((control.collisionFlags & CollisionFlags.Below) != 0);  
			if (collision == true) {
			
				setState (ENEMYCRAB);
			}
		}
		if (state == ENEMYCRAB) {
			if (stateFrame % 160 == 1) {
				if(targetObj == Player.GetMyPlayer())
					ownerID = Common.getMyPlayerID();
					
				if(ownerID == Common.getMyPlayerID())
					sendAction();
			}

				vel.y = -0.2F;
				if (stateFrame % 80 == 1) {
					GetComponent<Animation> ().Play (skeleton + "walk");
					targetAngle = Mathf.Atan2 (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
					float n = (Mathf.PI / 2);
					angle = targetAngle = (Mathf.RoundToInt (targetAngle / n)) * n;
					transform.eulerAngles = new Vector3 (0, angle * 180 / 3.1415F, 0);
				}
				vel.x = Mathf.Sin (angle) * walkSpeed;
				vel.z = Mathf.Cos (angle) * walkSpeed;
		}
	}

	void doSchnoodle(){
		if (state == ENEMYSCHNOODLE + AIINTRO) {

			if (stateFrame == 1) {
				print ("schnoodle intro");
				Common.PlayForcedSound ("enemyschnoodleintro");

				angle = Mathf.PI;
				transform.eulerAngles = new Vector3 (0, 180, 0);
				targetPos = pos;
				GameObj[] objs = objPet = GetComponentsInChildren<GameObj> ();
				for (int i = 0; i < objPet.Length; i++) {
					if (objs [i].name == "enemyschnoodlepart") {
						objs [i].spawnPos.x = objs [i].transform.position.x - transform.position.x;
						objs [i].spawnPos.z = objs [i].transform.position.z - transform.position.z;
						objs [i].spawnPos.y = 0;
						objs [i].objParent = this;
						objs [i].transform.parent = MapManager.rootRoom.transform;
						objs [i].defaultState = ENEMYSCHNOODLE + AIATTACK1;
						objs [i].setState (objs [i].defaultState);
					}
				}
				initFlash ();
			}

			for (int i = 0; i < objPet.Length; i++)
				objPet [i].invFrame = Common.FrameCount () + 10;
			
			if (targetObj == null || Common.getDist (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 20) {
				return;
			}
			
			if (stateFrame > 300) {
				GameUI.setBoss (this, "DARK SCHNOODLE THE WISE");
				setState (defaultState);
			}

		}
		
		if (targetObj == null || Common.getDist (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 30) {
				vel = Vector3.zero;
				return;
			}

		if (state == ENEMYSCHNOODLE) {
				
				if (stateFrame % 100 == 1) {
				if(targetObj == Player.GetMyPlayer())
					ownerID = Common.getMyPlayerID();
					
				if(ownerID == Common.getMyPlayerID())
					sendAction();
				}
				if (stateFrame % 100 == 1) {
					pos.y = spawnPos.y;
				
					targetPos.x += -8 + Common.Rnd (16, this);
					targetPos.z += -8 + Common.Rnd (16, this);
					if (targetPos.x < spawnPos.x - 10)
						targetPos.x = spawnPos.x - 4 + Common.Rnd (8, this);
					if (targetPos.x > spawnPos.x + 10)
						targetPos.x = spawnPos.x + 4 + Common.Rnd (8, this);
					if (targetPos.z < spawnPos.z - 10)
						targetPos.z = spawnPos.z - 4 + Common.Rnd (8, this);
					if (targetPos.z > spawnPos.z + 10)
						targetPos.z = spawnPos.z + 4 + Common.Rnd (8, this);
					if (Common.Rnd (100, this) < 30) {
						targetPos.x = targetObj.pos.x - 5 + Common.Rnd (10, this);
						targetPos.z = targetObj.pos.z - 5 + Common.Rnd (10, this);
					}
					walkSpeed = 0.025F + Common.Rnd (0.025F, this);
				}
				if (stateFrame % 10 == 1) {

					int count = 0;
					for (int i = 0; i < objPet.Length; i++) {
						if (objPet [i])
							count++;
					}
					if (stateFrame % 120 < 40 && count < 20) {
						float moveAngle = angle + Mathf.PI;
						moveAngle += -2F + Common.Rnd (4F, this);
						float angleOffset = moveAngle;
						Vector3 angleOffset2 = new Vector3 (Mathf.Sin (angleOffset) * 1, 0.8F,
                                            Mathf.Cos (angleOffset) * 1);
						GameObj w = MapManager.GetInstance ().spawnWeapon (this, pos + angleOffset2, 10);
						w.damage = w.baseDamage = 50;
						w.transform.localScale = new Vector3 (1.4F, 1.4F, 1.4F);
						w.angle = angleOffset;
					}
				}
				if (stateFrame % 300 >= 60 && stateFrame % 30 == 1) {
						
					float setAngle = 999;
					GameObj setObj = null;
					for (int i = 0; i < objPet.Length; i++) {
						if (objPet [i] != null && objPet [i].state == ENEMYSCHNOODLE + AIATTACK1) {
							objPet [i].pos.y = pos.y;
							objPet [i].transform.position = objPet [i].pos;
							float distance = Common.getDist3 (objPet [i].pos, targetObj.pos);
							distance += Common.Rnd (3F, this);
							if (distance < setAngle) {
								setAngle = distance;
								setObj = objPet [i];
							}
						}
					}
					if (setObj != null) {
						setObj.setState (ENEMYSCHNOODLE + AIATTACK2);
						if(ownerID == Common.getMyPlayerID())
							setObj.sendAction();
					}
				}
			
				angle = Mathf.Atan2 (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
				Transform body = transform.Find ("body");
				body.eulerAngles = new Vector3 (-100, angle * 180 / 3.1415F, 0);

				float vx = vel.z = vel.x = 0;
				if (pos.x < targetPos.x - walkSpeed)
					vel.x = walkSpeed;
				if (pos.x > targetPos.x + walkSpeed)
					vel.x = -walkSpeed;
				if (pos.z < targetPos.z - walkSpeed)
					vel.z = walkSpeed;
				if (pos.z > targetPos.z + walkSpeed)
					vel.z = -walkSpeed;
			}
				
			if (state == ENEMYSCHNOODLE + AIATTACK1) {
				pos.x = objParent.pos.x + spawnPos.x;
				pos.z = objParent.pos.z + spawnPos.z;
				pos.y = objParent.pos.y;
				transform.position = pos;
				if (stateFrame % 10 == 1) {
					GetComponent<Animation> ().Play (skeleton + "walk");
					targetAngle = Mathf.Atan2 (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
					targetAngle += (-0.5F + Common.Rnd (1F));
				}
				angle = Common.turnTo (angle, targetAngle, 0.05F);
				transform.eulerAngles = new Vector3 (0, angle * 180 / 3.1415F, 0);
			float df = hp / maxHP;
			float ds = 0.5F + df * 0.7F;
			transform.localScale = new Vector3 (ds, ds, ds);
			}

			if (state == ENEMYSCHNOODLE + AIATTACK2) {

				if (stateFrame == 1) {
					
					float chargeAngle = Mathf.Atan2 (targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
					chargeAngle += (-0.5F + Common.Rnd (1F, this));
					float angleSize = Mathf.PI / 4;
					angle = chargeAngle = (Mathf.RoundToInt (chargeAngle / angleSize)) * angleSize;

					walkSpeed = 0.08F + Common.Rnd (0.08F, this);

					velDamp.z = velDamp.x = 1.0F;
					transform.eulerAngles = new Vector3 (0, chargeAngle * 180 / 3.1415F, 0);
				}
				if (stateFrame < 110) {
					vel.x = Mathf.Sin (angle) * walkSpeed;
					vel.z = Mathf.Cos (angle) * walkSpeed;
				}
			float df = hp / maxHP;
			float ds = 0.5F + df * 0.7F;
			transform.localScale = new Vector3 (ds, ds, ds);
				if (stateFrame > 100) {
					velDamp.z = velDamp.x = 0.93F;
				}
				if (stateFrame > 110) {
					velDamp.z = velDamp.x = 1.0F;
					vel = Vector3.zero;
					targetPos = objParent.pos + spawnPos;

					float vx = vel.z = vel.x = 0;
					pos.y = objParent.pos.y;
					if (pos.x < targetPos.x - walkSpeed)
						vel.x = walkSpeed;
					if (pos.x > targetPos.x + walkSpeed)
						vel.x = -walkSpeed;
					if (pos.z < targetPos.z - walkSpeed)
						vel.z = walkSpeed;
					if (pos.z > targetPos.z + walkSpeed)
						vel.z = -walkSpeed;
					if (Common.getDist3 (targetPos, pos) < 0.5F)
						setState (defaultState);
				}
			}
		}
}
