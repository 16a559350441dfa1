/*
 * Drives the locally controlled character. FixedUpdate turns keyboard, mouse, touch and controller
 * input into held-frame counters (kPress*) and a velocity, runs doStand while in S_STAND, and
 * moves the camera when this is camPlayer. doStand reads those counters to face, animate and fire
 * weapons, to trigger skills B and C, and to limit how often sendAction runs. Start applies
 * defaults and updateStats, and the first Player to start becomes the static local player through
 * setMyPlayer.
 */
using UnityEngine;

public class Player:Character
{
	int blockBombFrame = 0;
	/// <summary>
	/// Frame number until which the character counts as shooting; it is set to the current frame +
	/// 2 on each frame A is held, so shooting ends two frames after release.
	/// </summary>
	int shootEndFrame = 0;
	/// <summary>
	/// The local player, set by the first Start that finds none and returned by GetMyPlayer.
	/// </summary>
	static Player player;
	public static Player camPlayer;
	/// <summary>
	/// Each kPress counter holds the number of consecutive FixedUpdate frames its input has been
	/// held and is 0 when released; kRelease counters count the frames since release.
	/// </summary>
	public int kPressSpace = 0;
	public int kPressA = 0;
	public int kPressB = 0;
	public int kPressUp = 0;
	public int kPressDown = 0;
	public int kPressC = 0;
	public int kPressMouse0 = 0;
	public int kPressMouse1 = 0;
	public int kReleaseMouse0 = 0;
	public int kReleaseMouse1 = 0;
	
	public KeyCode keyUp;
	public KeyCode keyDown;
	public KeyCode keyLeft;
	public KeyCode keyRight;
	public KeyCode keyBtnA;
	public KeyCode keyBtnB;
	public KeyCode keyBtnC;
	public KeyCode keyBtnUp;
	public KeyCode keyBtnDown;
	public KeyCode keySpace;
	// Use this for initialization

	public void Start()
	{
		base.Start ();
		hurtTime = 4;
		skeleton = name;
		dieSound = "char" + GameUI.getCharName(charID) + "death";
		hitSound = "char" + charID + "hurt0";
		if ( fallAnim == string.Empty )
		{
			fallAnim = skeleton + "fall";
		}
		if ( hurtAnim == string.Empty )
		{
			hurtAnim = skeleton + "hurt";
		}
		if ( walkAnim == string.Empty )
		{
			walkAnim = skeleton + "walk";
		}
		teamID = 1;
		// A defaultState of 0 means none was set, so the character starts in S_WALKTO; setMyPlayer
		// later overrides this with S_STAND for the local player.
		if ( defaultState == 0 )
		{
			state = defaultState = S_WALKTO;
		}
		updateStats();
		// Unity's Object bool conversion is false for null or destroyed, so only the first Player
		// to start claims the static slot.
		if ( !player )
		{
			setMyPlayer();
		}
	}
	public void OnDestroy()
	{
	}
	/// <summary>
	/// Sets stats from charID, then adds level bonuses. Example: charID 3 at weaponLV 1 gets
	/// weaponType 21 + 2*3 = 27; charID 1 at level 11 gets maxHP 80 + 30 = 110, and hp is refilled
	/// to match.
	/// </summary>
	public void updateStats()
	{
		if ( weaponLV <= 1 )
		{
			weaponType = 21 + (charID-1)*3;
		}
		baseDamage = damage = 1;
		if ( charID == 2)
		{
			baseDamage = damage = 1.2f;
		}
		if ( charID == 4  )
		{
			baseDamage = damage = 0.8f;
		}
		hp = maxHP = 70;
		if ( charID == 1  )
		{
			hp = maxHP = 80;
		}
		invFrameHurt = 120;
		walkSpeed = defaultWalkSpeed = 0.019f;
		if ( charID == 2 )
		{
			walkSpeed = defaultWalkSpeed = 0.018f;
		}
		if ( charID == 3 )
		{
			walkSpeed = defaultWalkSpeed = 0.021f;
		}
		if ( level >= 10 )
		{
			walkSpeed += 0.002f;
		}
		if ( level >= 11 )
		{
			hp = maxHP += 30;
		}
	}
	public void setMyPlayer()
	{
		keyLeft = KeyCode.A;
		keyRight = KeyCode.D;
		keyUp = KeyCode.W;
		keyDown = KeyCode.S;
		keyBtnA = KeyCode.N;
		keyBtnB = KeyCode.M;
		keyBtnC = KeyCode.B;
		keyBtnUp = KeyCode.H;
		keyBtnDown = KeyCode.B;
		keySpace = KeyCode.Space;
		base.Start();
		player = this;
		// Start calls updateStats before this assignment, so the level bonuses there use whatever
		// level held at that moment.
		level = GameUI.myLevel[GameUI.myCharID];
		defaultState = S_STAND;
		setState(defaultState);
	}
	public static Player GetMyPlayer(){
		return player;
	}
	
	void doStand(){
		if ( stateFrame == 1 )
		{
			GetComponent<Animation>().Play(walkAnim);
			vel.y = -0.03f;
		}

		// For the first 120 frames of the ready phase the character only falls and stays still; no
		// input is handled.
		if ( GameUI.state == GameUI.ST_READY && GameUI.stateFrame < 120 )
		{
			grav.y = -1;
			GetComponent<Animation>().Stop();
			return;
		}

		// Bit 4 of CollisionFlags is Below, meaning grounded; validPos keeps the last grounded
		// position.
		bool onGround = ((int)control.collisionFlags & 4) != 0;
		if( onGround ){
			validPos = pos;
		}
		grav.y = -0.005f;
		
		velDamp.x = 0.7f;
		velDamp.z = 0.7f;
		velDamp.y = 1f;
		steer.x = steer.z = walkSpeed;

		// If the height did not drop by at least 0.01 since oldPos, a strong downward speed is
		// forced.
		if ( transform.position.y > oldPos.y-0.01f )
		{	//falling
			vel.y = -0.25f;
		}

		Vector3 sPos = Camera.main.WorldToScreenPoint(transform.position);
		if( GameUI.isControllerControl ){
			// Atan2(dx, dy) gives radians measured from +Z, which is then converted to degrees for
			// the Y rotation.
			angle = Mathf.Atan2(GameUI.joyX[0]-GameUI.joyStartX[0], GameUI.joyStartY[0]-GameUI.joyY[0]);
			transform.eulerAngles = new Vector3(0, angle*180/3.1415927f, 0);
		}
		else if ( GameUI.isMouseControl )
		{	//dir by mouse pos
			angle = Mathf.Atan2(GameUI.mousePos.x-sPos.x, GameUI.mousePos.y-sPos.y);
			transform.eulerAngles = new Vector3(0, angle*180/3.1415927f-45, 0);
		}
		if ( kPressA <= 0 && kPressB <= 0 && !GameUI.isMouseControl && 
		    !GameUI.isTouchControl )
		{
			transform.eulerAngles = new Vector3(0, angle*180/3.1415927f, 0);
		}
		if ( kPressA > 0 || GameUI.isTouchA )
		{
			shootEndFrame = Common.FrameCount()+2;
		}
		else if( !GameUI.isMouseControl )
		{
			angle = Mathf.Atan2(vel.x, vel.z);
		}
		// While firing, the character snaps to face the closest enemy within 10 units; otherwise
		// it faces its movement direction.
		if ( (kPressA > 0 || GameUI.isTouchB || GameUI.isTouchA) )
		{	//turn by hitting button
			GameObj target = MapManager.GetInstance().getClosestEnemy(this, true);
			if ( target != null && Common.getDist3(target.pos, pos) < 10 )
			{
				angle = Mathf.Atan2(target.pos.x-pos.x, target.pos.z-pos.z);
				transform.eulerAngles = new Vector3(0, angle*180/3.1415927f, 0);
			}
			else if( !GameUI.isMouseControl )
			{
				angle = Mathf.Atan2(vel.x, vel.z);
				transform.eulerAngles = new Vector3(0, angle*180/3.1415927f, 0);
			}
		}
		else if( GameUI.isTouchControl )
		{
			transform.eulerAngles = new Vector3(0, angle*180/3.1415927f, 0);
		}
		// Animation priority is shoot, then walk (speed at least 0.01 on X or Z), then stop.
		if ( shootEndFrame > Common.FrameCount() )
		{
			GetComponent<Animation>().Play(skeleton + "shoot");
		}
		else if ( Mathf.Abs(vel.x) >= 0.01f || Mathf.Abs(vel.z) >= 0.01f )
		{
			GetComponent<Animation>().Play(walkAnim);
		}
		else if ( stateFrame > 1 )
		{
			GetComponent<Animation>().Stop(walkAnim);
		}
		float isShot = kPressA > 0 ? 1: 0;
		// A change in the shot flag, or a velocity change above 0.03 on either axis, forces an
		// immediate network update.
		if ( isShot != sentShot )
		{
			sendWalkTime = 0;
		}

		if ( Mathf.Abs(sentVelX-vel.x) > 0.03f ||
		    Mathf.Abs(sentVelZ-vel.z) > 0.03f )
		{
			sendWalkTime = 0;
		}
		
		if ( Common.FrameCount() > sendWalkTime && GetMyPlayer()==this )
		{
			// Otherwise updates are sent every 60 frames, or every 120 when speed is under 0.1.
			sendWalkTime = Common.FrameCount()+60;
			if( Common.getDist(vel.x, vel.z) < 0.1f )
			{
				sendWalkTime = Common.FrameCount()+120;
			}
			sentVelX = vel.x;
			sentVelZ = vel.z;
			sentShot = isShot;
			
			if ( shootEndFrame > Common.FrameCount() )
			{
				sendAction(S_SHOOT);
			}
			else
			{
				sendAction(S_WALKTO);
			}
		}
		// Skill C needs a full charge; it resets the charge, enters S_MAGIC and returns, skipping
		// the rest of this frame.
		if ( (kPressC > 0 || GameUI.isTouchC) && GameUI.chargeRatioC >= 1 )
		{	//skill C
			GameUI.chargeRatioC = 0;
			setState(S_MAGIC);
			sendAction();
			return;
		}
		// The bomb needs level 2 or higher, ammo and a full B charge. Weapon type is 31 + charID
		// below level 7 and 42 + charID from level 7, so charID 2 gives 33 or 44.
		if ( (kPressB > 0 || GameUI.isTouchB) && GameUI.myLevel[GameUI.myCharID] >= 2 &&
		    GameUI.myAmmo > 0 && GameUI.chargeRatioB >= 1)
		{
			GameUI.myAmmo--;
			GameUI.chargeRatioB = 0;
			Vector3 tVel = new Vector3(Mathf.Sin(angle)*1, 0, Mathf.Cos (angle)*1);
			if ( GameUI.myCharID == 2 )
			{
				tVel += Vector3.up;
			}
			if ( level < 7 )
			{
				GameObj obj = MapManager.GetInstance().spawnWeapons( this,
				                                                		base.transform.position + tVel*0.1f, 31+charID, weaponLV);
					obj.level = level;
			}
			else
			{
				GameObj obj = MapManager.GetInstance().spawnWeapons( this,
				                      base.transform.position + tVel*0.1f, 42+charID, weaponLV);
				obj.level = level;
			}
			
			Common.PlayForcedSound("char" + GameUI.getCharName(charID) + "mana");
			sendAction(S_BOMB);
			// Delays the next walk update by 20 frames so it does not follow the bomb action at
			// once.
			sendWalkTime = Common.FrameCount()+20;
		}
		// Once every 60 frames while shooting, the loop runs for i = -0.7 and 0.7 and spawns two
		// extra shots 0.7 rad to each side.
		if ( shootEndFrame > Common.FrameCount() && Common.FrameCount()%60 == 1 && homingType > 0 )
		{	//addition wep
			for(float i = -0.7f; i < 0.8f;i+=1.4f )
			{
				Vector3 tVel = new Vector3(Mathf.Sin(angle+i)*1, 1, Mathf.Cos (angle+i)*1);
				GameObj obj = MapManager.GetInstance().spawnWeapon( this,
				                                                             pos + tVel,8);
				obj.angle = angle+i*0.2f;
			}
		}
		// For charID 2 the linked sprite is hidden every frame and shown again only on frames that
		// fire.
		if ( charID == 2 )
		{
			objLink.GetComponent<SpriteRenderer>().enabled = false;
		}
		int shootAmount = level >= 7 ? 7: 9;
		if ( charID == 2 )
		{
			shootAmount = level >= 5 ? 5: 7;
		}
		// The fire interval is shootAmount frames, with pauses in each 50-frame cycle. Example
		// with 9: kPressA values 3, 12, 21, 30 and 39 fire, 48 is skipped (48 % 50 is 48, not
		// under 40), and 57 fires again.
		bool reg = kPressA > 0 && kPressA%shootAmount==3 && kPressA%50 < 40;
		if( GameUI.isTouchControl || GameUI.isControllerControl )
		{
			// Touch and controller input keep no frame-counting held counter, so timing uses
			// stateFrame while shooting instead.
			reg = shootEndFrame > Common.FrameCount() && stateFrame%shootAmount == 1;
		}
		if ( reg )
		{
			if ( charID == 2 )
			{
				objLink.GetComponent<SpriteRenderer>().enabled = true;
				Common.PlayShotSound("charedricshoot" + Common.Rnd(3));
			}
			else
			{
				Common.PlayShotSound("swoosh" + Common.Rnd (2));
			}

			Transform shootPos = transform.Find("shootpos");
			Vector3 tVel = new Vector3(Mathf.Sin(angle)*1, 0, Mathf.Cos (angle)*1);
			// Shots spawn just behind a "shootpos" child when one exists; otherwise they spawn 1
			// unit up and 0.1 forward.
			if( shootPos != null )
			{
				GameObj obj = MapManager.GetInstance().spawnWeapons( this,
				                                   shootPos.position+tVel*-0.1f, weaponType, weaponLV);
			}
			else
			{
				GameObj obj = MapManager.GetInstance().spawnWeapons( this,
				                                   transform.position+Vector3.up+tVel*0.1f, weaponType, weaponLV);
			}
		}
	}
	
	void FixedUpdate(){
		if ( MapManager.isReady == false )
			return;
		if ( gameObject.GetActive() == false )
			return;
		if ( Camera.main == null )
		{
			return;
		}
		base.FixedUpdate();
		// Cleared before sampling, so key and touch input leave kPressB at no more than 1; only
		// the right mouse button copies a longer count into it.
		kPressB = 0;
		if( GameUI.isMulti == false && state != dieState &&  Common.frameCount % 120 == 0 &&
		    hp < maxHP )
		{	//regen
			// Single-player regeneration every 120 frames of ceil(maxHP/100); for maxHP 70 that is
			// 1 hp.
			hp += Mathf.CeilToInt(maxHP/100f);
		}
		if ( GameUI.isTouchControl )
		{
			// Touch slot 1 acts as button A and slot 2 as button B; -1 means no touch.
			if ( GameUI.touchID[1] > -1 )
			{
				kPressA ++;
			}
			else {
				kPressA = 0;
			}
			if ( GameUI.touchID[2] > -1 )
			{
				kPressB ++;
			}
			else {
				kPressB = 0;
			}
		}
		if ( !GameUI.isTouchControl )
		{
			if (Input.GetKey(keyBtnA))
			{
				GameUI.mouseMoveFrame =-6000;
				kPressA ++;
			}
			else {
				kPressA = 0;
			}
			if (Input.GetKey(keyBtnB))
			{
				GameUI.mouseMoveFrame =-6000;
				kPressB ++;
			}
			else {
				kPressB = 0;
			}
			// Reads KeyCode.Space directly rather than keySpace.
			if (Input.GetKey(KeyCode.Space))
			{
				kPressSpace++;
			}
			else {
				kPressSpace = 0;
			}
			if (Input.GetKey(keyBtnUp))
			{
				kPressUp ++;
			}
			else {
				kPressUp = 0;
			}
			if (Input.GetKey(keyBtnDown))
			{
				kPressDown ++;
			}
			else {
				kPressDown = 0;
			}
			if (Input.GetKey(keyBtnC))
			{
				kPressC ++;
			}
			else {
				kPressC = 0;
			}
			if ( Input.GetMouseButton(0) )
			{
				kPressMouse0++;
				// Holding the left mouse button overwrites kPressA with its own counter, and the
				// right button does the same for kPressB.
				kPressA = kPressMouse0;
				kReleaseMouse0 = 0;
			}
			else {
				kReleaseMouse0++;
				kPressMouse0 = 0;
			}
			if ( Input.GetMouseButton(1) )
			{
				kPressMouse1++;
				kPressB = kPressMouse1;
				kReleaseMouse1 = 0;
			}
			else {
				kReleaseMouse1++;
				kPressMouse1 = 0;
			}
		}
		if ( GameUI.isControllerControl ){
			// These counters change only when GetButtonDown or GetButtonUp report, not on every
			// held frame as in the keyboard branch.
			if ( GameUI.controllerPlayer.GetButtonDown("BtnA") ){
				kPressA++;
			}
			if ( GameUI.controllerPlayer.GetButtonUp("BtnA") ){
				kPressA = 0;
			}
			if ( GameUI.controllerPlayer.GetButtonDown("BtnB") ){
				kPressB++;
			}
			if ( GameUI.controllerPlayer.GetButtonUp("BtnB") ){
				kPressB = 0;
			}
			if ( GameUI.controllerPlayer.GetButtonDown("BtnY") ){
				kPressC++;
			}
			if ( GameUI.controllerPlayer.GetButtonUp("BtnY") ){
				kPressC = 0;
			}
		}
		if ( steer.x != 0 || steer.z != 0 )
		{
			if ( GameUI.isTouchControl )
			{
				if ( GameUI.touchID[0] > -1 )
				{
					// The touch joystick sets velocity directly at steer.z*6, or at steer.z*4
					// while A is touched; at joyDist 10 or less it holds still, and the angle is
					// turned by a quarter pi.
					float tSteerZ = steer.z*6;
					if( GameUI.touchID[1] > -1 )
					{
						tSteerZ = steer.z*4;
					}
					vel.x = vel.z = 0;
					if ( GameUI.joyDist[0] > 10 )
					{
						vel.x = Mathf.Sin(GameUI.joyAngle[0]+3.1415927f/4)*tSteerZ;
						vel.z = -Mathf.Cos(GameUI.joyAngle[0]+3.1415927f/4)*tSteerZ;
					}
				}
			}
			else
			{
			if( Input.GetKey( keyLeft ) || Input.GetKey(KeyCode.LeftArrow) ||
			   (GameUI.isControllerControl && GameUI.controllerPlayer.GetAxis("Horizontal")<-0.2f))
			{
				// Keys add to velocity each frame, at 0.7 of steer while shooting and 1.1
				// otherwise; doStand damps X and Z by 0.7 per frame.
				vel.x -= kPressA>0 ? steer.x*0.7f: steer.x*1.1f;
			}
			if( Input.GetKey( keyRight ) || Input.GetKey(KeyCode.RightArrow) ||
				(GameUI.isControllerControl && GameUI.controllerPlayer.GetAxis("Horizontal")>0.2f) )
			{
				vel.x += kPressA>0 ? steer.x*0.7f: steer.x*1.1f;
			}
			if( Input.GetKey( keyUp ) || Input.GetKey(KeyCode.UpArrow) ||
			    (GameUI.isControllerControl && GameUI.controllerPlayer.GetAxis("Vertical")>0.2f))
			{
				vel.z += kPressA>0 ? steer.z*0.7f: steer.z*1.1f;
			}
			if( Input.GetKey( keyDown ) || Input.GetKey(KeyCode.DownArrow) ||
			    (GameUI.isControllerControl && GameUI.controllerPlayer.GetAxis("Vertical")<-0.2f))
			{
				vel.z -= kPressA>0 ? steer.z*0.7f: steer.z*1.1f;
			}
			}
		}
		if ( state == S_STAND )
		{
			doStand();
		}
		if ( camPlayer == this )
		{
			// The camera target averages the player with each live boss and is held within 5 units
			// of the player. Example: one boss at x 20 and the player at 0 average to 10, which is
			// pulled back to 5. Without bosses, and on any map other than 9, the player position
			// is used with no height offset.
			Vector3 camPos = transform.position;
			int count = 1;
			if ( GameUI.bossList.Count > 0 )
			{
				for (int i = 0; i < GameUI.bossList.Count; i++)
				{
					GameObj obj = (GameObj)GameUI.bossList[i];
					if ( obj && obj.hp > 0 )
					{
						camPos.x += obj.pos.x;
						camPos.z += obj.pos.z;
						count ++;
					}
				}
				camPos.x /= count;
				camPos.z /= count;
				if ( GameUI.mapID == 7 )
				{
					camPos.z -= 4;
				}
				if ( GameUI.mapID == 6 )
				{
					camPos.x += 3;
				}
				if ( Common.getDist3(camPos, transform.position) > 5 )
				{
					float tAngle = Mathf.Atan2(camPos.x-transform.position.x,camPos.z-transform.position.z);
					camPos = transform.position;
					camPos.x += Mathf.Sin(tAngle)*5;
					camPos.z += Mathf.Cos(tAngle)*5;
				}
				camPos.y += 6;
				camPos.z -= 3;
			}
			else if ( GameUI.mapID == 9 )
			{
				for (int i = 0; i < GameUI.midBossList.Count; i++)
				{
					GameObj obj = (GameObj)GameUI.midBossList[i];
					if ( obj && obj.hp > 0 )
					{
						camPos.x += obj.pos.x;
						camPos.z += obj.pos.z;
						count ++;
					}
				}
				camPos.x /= count;
				camPos.z /= count;
				if ( Common.getDist3(camPos, transform.position) > 5 )
				{
					float tAngle = Mathf.Atan2(camPos.x-transform.position.x,camPos.z-transform.position.z);
					camPos = transform.position;
					camPos.x += Mathf.Sin(tAngle)*5;
					camPos.z += Mathf.Cos(tAngle)*5;
				}
				camPos.y += 6;
				camPos.z -= 3;
			}
			// Keeps the camera from following the player below a height of -8.
			if ( camPos.y < -8 )
			{
				camPos.y = -8;
			}
			MyCamera.getInstance().setPosition(camPos);
		}
	}
}
