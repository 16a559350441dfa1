/*
 * Sets up each enemy kind by matching the GameObject's name against fixed strings, then runs one
 * AI routine per physics step, picked from the current state. At Start, initEnemy writes generic
 * defaults and then the matching kind's overrides. It then applies a shared mid-boss link,
 * registers a position-based save ID with MapManager, rolls the coin drop, scales HP by
 * GameUI.aiHPRatio and enters the first state. FixedUpdate rounds the state down to its tens and
 * calls the matching routine. The two routines shown wait while their target is missing or far
 * away, send sync actions every 60 frames, and steer on angles snapped to 45 or 90 degrees.
 */
using UnityEngine;
using System.Collections;

public partial class Enemy : Character {
	ArrayList dataList;
	
	public Enemy() {
	}
	
	// Use this for initialization
	new public void Start () {
		// Character's Start runs before initEnemy, so the kind values written next overwrite
		// anything base.Start set; initEnemy only calls setState if state is still 0 afterwards.
		base.Start();
		initEnemy();
	}

	/// <summary>
	/// Character's FixedUpdate runs first each step, then the target is filled in, so every routine
	/// below can read targetObj except where it is still empty.
	/// </summary>
	new public void FixedUpdate () {
		base.FixedUpdate();
		// Only spawn points hand their enemies a target; the others take the nearest hero.
		if(!targetObj) targetObj = MapManager.GetInstance().getClosestEnemy(this);
		// An enemy state is its base state plus AIINTRO..AIATTACK6, so the state rounded down to
		// its tens names the routine.
		int ai = state / 10 * 10;
		// The exact-state checks for wait, mid-boss wait/intro and around-wall come before the
		// tens table, so those states win over any AI routine. For the table, integer division
		// drops the ones digit: a state of 47 gives 47 / 10 * 10 = 40. A state that matches no
		// branch gets no AI step this frame.
		if(state == S_WAIT) doWait();
		else if(state == S_MIDBOSSWAIT || state == S_MIDBOSSINTRO) doMidBossWait();
		else if(state == S_AROUNDWALL) doAroundWall();
		else if(ai == ENEMYTROOP1) doEnemyTroop1();
		else if(ai == ENEMYZAMBARBONE) doEnemyZambarbone();
		else if(ai == ENEMYREBEL1) doEnemyRebel1();
		else if(ai == ENEMYWATCHER1) doEnemyWatcher();
		else if(ai == ENEMYBROCK) doEnemyBrock();
		else if(ai == ENEMYSHIELDGUARD) doEnemyShieldGuard();
		else if(ai == ENEMYANUBURAK) doEnemyAnuburak();
		else if(ai == TURRET1) doTurret1();
		else if(ai == ENEMYBAKER) doBaker();
		else if(ai == SKELETONTURRET1) doSkeletonTurret1();
		else if(ai == ENEMYWALLACE) doEnemyWallace();
		else if(ai == ENEMYBAT1) doEnemyBat1();
		else if(ai == TURRETCLASSIC1) doTurretClassic1();
		else if(ai == TURRETGAS1) doTurretGas1();
		else if(ai == ENEMYSPECTRE) doEnemySpectre();
		else if(ai == ENEMYPOLIANA) doEnemyPoliana();
		else if(ai == ENEMYGIANTRAT) doEnemyGiantRat();
		else if(ai == ENEMYVAMPIREBAT) doEnemyVampireBat();
		else if(ai == ENEMYRATKING) doRatKing();
		else if(ai == ENEMYWORMULON) doWormulon();
		else if(ai == ENEMYSPECTRE2) doEnemySpectre2();
		else if(ai == TURRETWALL1) doTurretWall1();
		else if(ai == ENEMYSLIME) doEnemySlime();
		else if(ai == ENEMYKNIGHT) doEnemyKnight();
		else if(ai == ENEMYSHMEENUS) doEnemyShmeenus();
		else if(ai == ENEMYGNOME) doEnemyGnome();
		else if(ai == ENEMYWIZARD) doWizard();
		else if(ai == ENEMYHUNTER) doHunter();
		else if(ai == ENEMYTREANT) doTreant();
		else if(ai == ENEMYSERPENT) doSerpent();
		else if(ai == ENEMYBARKER) doBarker();
		else if(ai == ENEMYDEATH) doDeath();
		else if(ai == ENEMYGOGAMEL) doGogamel();
		else if(ai == ENEMYCRAB) doCrab();
		else if(ai == ENEMYSCHNOODLE) doSchnoodle();
		else if(ai == ENEMYABORSPAWNER) doAbor();
		else if(ai == ENEMYABOR) doAbor();
		else if(ai == ENEMYMAGNEMMAR) doMagnemmar();
		else if(ai == ENEMYTOM) doTom();
		else if(ai == ENEMYCYCLONIUS) doCyclonius();
		else if(ai == BREAKABLECRATE) doBreakableCrate();
		else if(ai == ENEMYPROPHET) doProphet();
		else if(ai == ENEMYSHMEENUSSMALL) doProphet();
	}
	
	/// <summary>
	/// Every kind starts from the same defaults: speed 0.08, damage 45, 1 HP and team 2. The name
	/// blocks below then overwrite only what they list. The match is exact string equality, so a
	/// name missing from the list keeps only these defaults and defaultState stays unset.
	/// </summary>
	private void initEnemy () {
		// skeleton is the prefix for the walk, hurt and fall animation names filled in near the
		// end. enemyumberto later swaps it to reuse the poliana clips.
		skeleton = name;
		walkSpeed = 0.08f;
		damage = baseDamage = 45;
		hp = maxHP = 1;
		teamID = 2;

		if (name=="enemyzombie") {
			dieSound = "enemyzombiedeath" + Common.RndReal(3);
			defaultState = ENEMYTROOP1;
			hp = maxHP = 1.2f;
		}
		if (name=="enemyzambarbone") {
			nickName = "ZAMBAR BONE";
			dieSound = "enemybloodcagedeath";
			defaultState = ENEMYZAMBARBONE;
			hp = maxHP = 14;
			// Map-specific values replace the base HP rather than adding to it. They are still
			// multiplied by aiHPRatio at the end, like every kind except the gnome.
			if (GameUI.mapID == 9) {
				hp = maxHP = 15;
			}
			hurtState = 0;
			invFrameHurt = 5;
			walkSpeed = 0.07f;
		}

		if (name=="enemygoblinarcher") {
			nickName = "GOBLIN ARCHER";
			
			dieSound = name + "death" + Common.RndReal(2);
			defaultState = ENEMYREBEL1;
			walkSpeed = 0.085f;
			hp = maxHP = 2;
		}
		
		// set watcher enemy state
		if (name=="enemywatcher") {
			nickName = "THE WATCHER";
			
			dieSound = name + "death";
			defaultState = ENEMYWATCHER1;
			walkSpeed = 0.08f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 3;
			
			hp = maxHP = 14;
			if (GameUI.mapID == 9) {
				hp = maxHP = 28;
			}
		}
		if (name=="enemybrock") {
			nickName = "THE BROCK";
			
			dieSound = name + "death";
			defaultState = ENEMYBROCK;
			walkSpeed = 0.05f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 2;
			
			hp = maxHP = 16;
			if (GameUI.stageID == 4) {
				hp = maxHP = 20;
			}
		}

		if (name=="turret1") {
			dieSound = "enemyturretdeath";
			defaultState = TURRET1;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 2;
			hp = maxHP = 0.1f;
		}
		
		// shield guard
		if (name=="enemyshieldguard") {
			nickName = "BERFUS";
			
			dieSound = "enemyrowariodeath";
			defaultState = ENEMYSHIELDGUARD;
			walkSpeed = 0.07f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 6;
			
			hp = maxHP = 9;
			if (GameUI.mapID == 9) {
				hp = maxHP = 15;
			}
			// The shield is a separate object spawned from spawnList[4] and parented to the room
			// root, not to the enemy. It follows the enemy through attachObj, which points at the
			// shield bone found by this path. It gets the same teamID 2 as the enemy.
			Transform objLink = transform.Find("body/shoulderL/armL/shieldholder/shield");
			GameObject obj = (GameObject)Instantiate(MapManager.GetInstance().spawnList[4], transform.position, Quaternion.identity);
			obj.transform.SetParent(MapManager.rootRoom.transform);
			GameObj obj2 = obj.GetComponent<SolidShield>();
			((SolidShield)obj2).attachObj = objLink.gameObject;
			obj2.teamID = 2;
		}
		
		if (name=="enemyanuburak") {
			dieSound = "enemysoftshellcrabdeath";
			defaultState = ENEMYANUBURAK;
			walkSpeed = 0.11f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 6;

			hp = maxHP = 12;
		}
		if (name=="enemyshmeenus") {
			dieSound = "enemyschmneenusdeath";
			defaultState = ENEMYSHMEENUS;
			walkSpeed = 0.05f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 6;
			
			hp = maxHP = 13;
		}
		if (name=="enemyknight") {
			defaultState = ENEMYKNIGHT;
			
			hp = maxHP = 0;
		}
		if (name=="enemybaker") {
			nickName = "THE BAKER";
			
			dieSound = name + "death";
			defaultState = ENEMYBAKER;
			// The baker sets intro and wait states as well as its default. The start-state choice
			// at the end prefers waitState, so it begins in S_WAIT.
			introState = ENEMYBAKER + AIINTRO;
			waitState = S_WAIT;
			walkSpeed = 0.04f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 6;

			hp = maxHP = 170;
			if (GameUI.mapID == 9) {
				hp = maxHP = 90;
			}
		}
		if (name=="skeletonturret") {
			dieSound = "enemybloodcagedeath";
			defaultState = SKELETONTURRET1;
			invFrameHurt = 5;
			hurtTime = 6;
			
			hp = maxHP = 6;
		}
		if (name=="enemyskavenger") {
			dieSound = "enemygoblinarcherdeath" + Common.RndReal(3);
			defaultState = ENEMYTROOP1;
			hp = maxHP = 1.2f;
		}
		// wallace
		if (name=="enemywallace") {
			walkSpeed = 0.14f;
			hp = maxHP = 2;
			dieSound = "enemyzombiedeath" + Common.RndReal(3);
			defaultState = ENEMYWALLACE;
			introState = ENEMYWALLACE + AIINTRO;
		}
		// bat1
		if (name=="enemybat1") {
			dieSound = "enemydeath" + Common.RndReal(7);
			walkSpeed = 0.14f;
			hurtState = 0;
			hp = maxHP = 0.1f;
			dieSound = "enemybatdeath";
			defaultState = ENEMYBAT1;
		}
		if (name=="turretclassic1") {
			dieSound = "enemyturretdeath";
			nickName = "TURRETS";
			hurtState = 0;
			defaultState = TURRETCLASSIC1;
			invFrameHurt = 5;
			hurtTime = 2;
			hp = maxHP = 8;
			
			if (GameUI.mapID == 9) {
				hp = maxHP = 9;
			}
		}
		if (name=="turretgas1") {
			dieSound = "enemyturretdeath";
			nickName = "TURRETS";
			hurtState = 0;
			defaultState = TURRETGAS1;
			invFrameHurt = 5;
			hurtTime = 2;
			hp = maxHP = 8;
			
			if (GameUI.mapID == 9) {
				hp = maxHP = 25;
			}
		}
		if (name=="turretwall1") {
			dieSound = "enemyturretdeath";
			nickName = "TURRETS";
			hurtState = 0;
			defaultState = TURRETWALL1;
			print ("wallturret1 " + transform.eulerAngles + " " + transform.parent);
			
			hp = maxHP = 10;
		}
		
		if (name=="enemyspectre") {
			nickName = "SPECTRE";
			walkSpeed = 0.06f;
			hurtState = 0;
			hp = maxHP = 0;
			defaultState = ENEMYSPECTRE;
		}
		if (name=="enemyspectre2") {
			walkSpeed = 0.06f;
			damage = baseDamage = 50;
			hp = maxHP = 0;
			hurtState = 0;
			defaultState = ENEMYSPECTRE2;
		}
		
		if (name=="enemypoliana") {
			nickName = "POLIANA";
			dieSound = name + "death";
			walkSpeed = 0.08f;
			
			invFrameHurt = 5;
			hurtTime = 2;
			
			hp = maxHP = 10;
			
			defaultState = ENEMYPOLIANA;
			
			dieState = ENEMYPOLIANA + AIDEATH;
		}
		
		if (name=="enemyumberto") {
			dieSound = "enemypolianadeath";
			walkSpeed = 0.06f;
			invFrameHurt = 5;
			hurtTime = 2;
			
			hp = maxHP = 5;

			skeleton = "enemypoliana";
			defaultState = ENEMYPOLIANA;
		}
		
		if (name=="enemygiantrat") {
			dieSound = name + "death";
			defaultState = ENEMYGIANTRAT;
			hp = maxHP = 16;
			hurtState = 0;
			invFrameHurt = 5;
			walkSpeed = 0.05f;
		}
		
		if (name=="enemyvampirebat") {
			nickName = "VAMPIRE BAT";
			
			dieSound = name + "death";
			defaultState = ENEMYVAMPIREBAT;
			hp = maxHP = 16;
			hurtState = 0;
			invFrameHurt = 5;
			walkSpeed = 0.05f;
		}
		
		if (name=="enemyslime") {
			nickName = "SLIME";
			dieSound = "enemydeath" + Common.RndReal(7);
			defaultState = ENEMYSLIME;
			dieState = ENEMYSLIME + AIDEATH;
			hp = maxHP = 3;
			// Slimes spawned at a y scale under 0.4 get 1 HP instead of 3. This also keeps them
			// below the maxHP thresholds that raise coinPercent.
			if (transform.localScale.y < 0.4f) {
				hp = maxHP = 1;
			}
			hurtState = 0;
			invFrameHurt = 5;
			walkSpeed = 0.085f;
		}
		
		if (name=="enemyratking") {
			nickName = "THE RAT KING";
			
			dieSound = name + "death";
			defaultState = ENEMYRATKING;
			introState = ENEMYRATKING + AIINTRO;
			waitState = S_WAIT;
			walkSpeed = 0.04f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 6;

			hp = maxHP = 160;
			if (GameUI.mapID == 9) {
				hp = maxHP = 130;
			}
		}
		
		if (name=="enemywormulon") {
			dieSound = "charwormulonbigdeath";
			defaultState = ENEMYWORMULON;
			introState = ENEMYWORMULON + AIINTRO;
			waitState = S_WAIT;
			walkSpeed = 0.04f;
			hurtState = 0;
			invFrameHurt = 5;
			hurtTime = 6;

			hp = maxHP = 160;
			
			// The worm is placed at y = -10 at start, keeping its x and z.
			transform.position = new Vector3(transform.position.x, -10, transform.position.z);
			
			// closed atk beam
			for (int i=1; i<=2; i++) {
				for (int j=0; j<=2; j++) {
					Transform objLink = transform.Find("body/head/wormulonlaser"+i+"/wormulonlaser_"+j);
					objLink.gameObject.GetComponent<MeshRenderer>().enabled = false;
				}
			}
		}
		
		if (name=="bombbarrel1") {
			hp = maxHP = 2;
			hurtState = 0;
			defaultState = BOMBBARREL1;
		}
		
		// break object
		if (name=="bombbarrel1") {
			hp = maxHP = 2;
			hurtState = 0;
			defaultState = BOMBBARREL1;
		}

		// enemies
		if (name=="enemygnome") {
			dieSound = name + "death";
			hp = maxHP = 200;
			// The gnome has 200 HP and does no damage. It is also the one kind left out of the
			// aiHPRatio scaling below.
			damage = baseDamage = 0;
			walkSpeed = 0.15f;
			hurtState = 0;
			defaultState = ENEMYGNOME;
		}
		if (name=="enemygrunter") {
			nickName = "GRUNTER HUNTER";
			
			walkSpeed = 0.10f;
			hurtState = 0;
			hp = maxHP = 0.1f;
			if (GameUI.mapID == 9) {
				hp = maxHP = 4;
			}
			
			dieSound = name + "death";
			defaultState = ENEMYHUNTER;
		}
		if (name=="enemytreant") {
			dieSound = name + "death";
			
			hp = maxHP = 13;
			invFrameHurt = 5;
			walkSpeed = 0.05f;
			hurtState = 0;
			introState = ENEMYTREANT + AIINTRO;
			defaultState = ENEMYTREANT;
			// Moves objLink from its current parent to the treant's own parent.
			objLink.transform.parent = transform.parent;
			
			// hide all
			MeshRenderer[] leafs = this.GetComponentsInChildren<MeshRenderer>();
			for (int i=0; i<leafs.Length; i++) {
				leafs[i].enabled = false;
			}
			
			initFlash();
		}
		
		if (name=="enemywizard") {
			dieSound = name + "death";
			hp = maxHP = 16;
			invFrameHurt = 5;
			walkSpeed = 0.08f;
			hurtState = 0;
			defaultState = ENEMYWIZARD;
		}

		if (name=="enemyserpent") {
			dieSound = name + "death";
			hp = maxHP = 5;
			invFrameHurt = 5;
			walkSpeed = 0.12f;
			hurtState = 0;
			defaultState = ENEMYSERPENT;
			dieState = ENEMYSERPENT + AIDEATH;
		}
		if (name=="enemyserpentpart") {
			dieSound = "enemyserpentdeath";
			hp = maxHP = 3;
			invFrameHurt = 5;
			walkSpeed = 0.1f;
			hurtState = 0;
			// AIATTACK1 is added to the serpent's base state, so FixedUpdate still rounds this
			// state down to ENEMYSERPENT and runs doSerpent.
			defaultState = ENEMYSERPENT + AIATTACK1;
			
			// The part's CharacterController is turned off and the part is reparented to the room
			// root, so it no longer moves with the serpent body.
			control.enabled = false;
			
			// detach
			transform.parent = MapManager.rootRoom.transform;
		}
		
		if (name=="enemybarker") {
			dieSound = name + "death";
			hp = maxHP = 30;
			invFrameHurt = 5;
			walkSpeed = 0.05f;
			hurtState = 0;
			defaultState = ENEMYBARKER;
		}
		
		if (name=="enemydeath") {
			nickName = "The Messenger of Death";
			
			dieSound = name + "death";
			hp = maxHP = 45;
			invFrameHurt = 5;
			walkSpeed = 0.07f;
			hurtState = 0;
			damage = baseDamage = 200;
			defaultState = ENEMYDEATH;
		}
		if (name=="enemygogamel") {
			dieSound = name + "death";

			hp = maxHP = 0;
			defaultState = ENEMYGOGAMEL;
			introState = ENEMYGOGAMEL + AIINTRO;
			dieState = ENEMYGOGAMEL + AIDEATH;
			waitState = S_WAIT;
		}
		if (name=="gogamelpart") {
			hp = maxHP = 34;
			invFrameHurt = 5;
			transform.parent = MapManager.rootRoom.transform;
			hurtState = 0;
			// angle is in radians and the transform in degrees: PI here matches the 180 degree
			// rotation set below.
			angle = Mathf.PI;
			dieState = S_BOSSBUBBLINGSMALL;
			
			transform.eulerAngles = new Vector3(0, 180, 0);
		}
		
		if (name=="enemycrab") {
			dieSound = "enemysoftshellcrabdeath";
			hp = maxHP = 1;
			defaultState = ENEMYCRAB;
			introState = ENEMYCRAB + AIINTRO;
			hurtState = 0;
			walkSpeed = 0.05f;
		}
		
		if (name=="enemyschnoodle") {
			dieSound = name + "death";
			hp = maxHP = 80;
			hurtState = 0;
			defaultState = ENEMYSCHNOODLE;
			introState = ENEMYSCHNOODLE + AIINTRO;
			dieState = S_BOSSBUBBLINGSMALL;
			waitState = S_WAIT;
			invFrameHurt = 5;
			
			crippleRatio = 0.83f;
			walkSpeed = 0.05f;
		}
		if (name=="enemyschnoodlepart") {
			dieSound = "enemygiantratdeath";
			dieState = S_DIE;
			crippleRatio = 0.91f;
			weaponResistance = 0.2f;
			// Each part rolls its own HP, 6 plus Common.Rnd(10, this). invFrame is set 999999
			// frames past the current frame count.
			hp = maxHP = 6 + Common.Rnd(10, this);
			invFrameHurt = 5;
			invFrame = Common.FrameCount() + 999999;
			hurtState = 0;
			damage = baseDamage = 50;
			angle = Mathf.PI;
			transform.eulerAngles = new Vector3(0, 180, 0);
		}
		
		if (name=="enemyaborspawner") {
			hp = maxHP = 200;
			hurtState = 0;
			defaultState = ENEMYABORSPAWNER;
			introState = ENEMYABORSPAWNER + AIINTRO;
		}
		if (name=="enemyaborspawnerboss") {
			hp = maxHP = 180;
			hurtState = 0;
			isBoss = true;
			defaultState = ENEMYABORSPAWNER;
			introState = ENEMYABORSPAWNER + AIINTRO;
			waitState = S_WAIT;
			print ("aborSpawner");
		}
		if (name=="enemyabor") {
			hp = maxHP = 20;
			hurtState = 0;
			defaultState = ENEMYABOR;
			dieState = 0;
			damage = baseDamage = 50;
			walkSpeed = 0.11f;
		}
		
		if (name=="enemymagnemmar") {
			dieSound = name + "death";
			
			nickName = "MAGNEMMAR";
			
			hp = maxHP = 130;
			if (GameUI.mapID == 9) {
				hp = maxHP = 100;
			}
			invFrameHurt = 5;
			hurtState = 0;
			defaultState = ENEMYMAGNEMMAR;
			introState = ENEMYMAGNEMMAR + AIINTRO;
			dieState = ENEMYMAGNEMMAR + AIDEATH;
			
			// Only the magnemmar disables objLink's SphereCollider here. The shared block further
			// down also reaches this kind when objLink exists.
			if (objLink) {
				GameObj objTmp = objLink.GetComponent<GameObj>();
				
				if (objTmp.GetComponent<SphereCollider>()) {
					objTmp.GetComponent<SphereCollider>().enabled = false;
				}
			}
		}
		if (name=="enemymagnemmarghost") {
			hp = maxHP = 20;
			hurtState = 0;
			defaultState = ENEMYMAGNEMMAR + AIATTACK2;
			walkSpeed = 0.11f;
		}
		if (name=="enemytom") {
			dieSound = "enemyharrydeath";
			
			nickName = "TOM THE PLOTTER";
			
			walkSpeed = 0.06f;
			
			hp = maxHP = 35;
			if (GameUI.mapID == 9) {
				hp = maxHP = 22;
			}
			hurtState = 0;
			invFrameHurt = 10;
			defaultState = ENEMYTOM;
			introState = ENEMYTOM + AIINTRO;
			dieState = ENEMYTOM + AIDEATH;
		}
		
		if (name=="breakablebarrel1" || name=="breakablecrate1" || name=="breakablecrate2") {
			hp = maxHP = 2;
			damage = baseDamage = 0;
			hurtState = 0;
			dieSound = "barrel";
			
			defaultState = BREAKABLECRATE;
			dieState = BREAKABLECRATE + AIDEATH;
			
			walkSpeed = 0.11f;
		}
		if (name=="enemycyclonius") {
			dieSound = "enemyalphamagnusdeath";
			hurtState = 0;
			hp = maxHP = 1;
			damage = baseDamage = 0;
			defaultState = ENEMYCYCLONIUS;
			dieState = S_BOSSBUBBLING;
			introState = ENEMYCYCLONIUS + AIINTRO;
			waitState = S_WAIT;
			walkSpeed = 0.03f;
		}
		if (name=="enemycycloniusskull") {
			hurtState = 0;
			invFrameHurt = 5;
			hp = maxHP = 7+Common.Rnd(13f, this);
			// Both skull kinds use ENEMYCYCLONIUS + AIATTACK1, so they run doCyclonius. The red
			// skull gets 0 HP and an invFrame 99999 frames ahead.
			defaultState = ENEMYCYCLONIUS + AIATTACK1;
		}
		if (name=="enemycycloniusskullred") {
			hurtState = 0;
			hp = maxHP = 0;
			invFrame = Common.FrameCount() + 99999;
			defaultState = ENEMYCYCLONIUS + AIATTACK1;
		}
		if (name=="enemycycloniusboy") {
			hurtState = 0;
			hp = maxHP = 40;
			invFrameHurt = 5;
			defaultState = ENEMYCYCLONIUS + AIATTACK2;
			walkSpeed = 0.06f;
			waitState = S_WAIT;
		}
		if (name=="enemyprophet") {
			dieSound = name + "death";
			hp = maxHP = 240;
			defaultState = ENEMYPROPHET;
			hurtState = 0;
			invFrameHurt = 15;
			introState = ENEMYPROPHET + AIINTRO;
			waitState = S_WAIT;
			walkSpeed = 0.06f;
		}
		if (name=="enemyshmeenussmall") {
			dieSound = "enemyschmeenusdeath";
			hp = maxHP = 25;
			defaultState = ENEMYSHMEENUSSMALL;
			hurtState = 0;
			invFrameHurt = 5;
			walkSpeed = 0.03f;
		}
		
		if (name=="enemysquid") {
			walkSpeed = 0.15f;
			hurtState = 0;
			hp = maxHP = 1;
			dieSound = "enemygiantratdeath";
			defaultState = ENEMYSQUID;
		}
		
		// Runs for every kind except the abor spawner. If objLink carries a SphereCollider, the
		// collider is disabled and the enemy switches to the mid-boss wait/intro states, which
		// FixedUpdate sends to doMidBossWait, with the ENEMYTOM death state. GetComponent also
		// returns disabled components, so the magnemmar still gets these overrides after its own
		// block disabled the collider.
		if (objLink && defaultState != ENEMYABORSPAWNER) {
			GameObj objTmp = objLink.GetComponent<GameObj>();
			
			if (objTmp) {
				if (objTmp.GetComponent<SphereCollider>()) {
					objTmp.GetComponent<SphereCollider>().enabled = false;
					
					waitState = S_MIDBOSSWAIT;
					introState = S_MIDBOSSINTRO;
					dieState = ENEMYTOM + AIDEATH;
				}
			}
		}
		
		// save status
		if (objectID == string.Empty || objectID == null) {
			// Example: an enemy at x = 3.5, z = -2 gets the ID "ai_3.5_-2". The ID is registered
			// with MapManager only when no ID was set before.
			objectID = "ai_" + transform.position.x + "_" + transform.position.z;
			MapManager.GetInstance().initEnemy(gameObject, objectID);
		}
		
		// The start state is chosen in priority order: wait, then intro, then default, with later
		// assignments winning. For example, the crab has default and intro states, so it starts in
		// its intro. The baker also has a wait state, so it starts in S_WAIT.
		int newState = 0;
		if (defaultState > 0) {
			newState = defaultState;
		}
		if (introState > 0) {
			newState = introState;
		}
		if (waitState > 0) {
			newState = waitState;
		}
		
		// coins
		if (maxHP > 2) {
			if (coinPercent < 70) {
				coinPercent = 70;
			}
		}
		if (maxHP > 10) {
			if (coinPercent < 100) {
				coinPercent = 100;
			}
		}
		
		if (Common.Rnd(100) < coinPercent) {
			// The cast binds to maxHP before the division. For the zambar bone, 14 gives 7 coins,
			// or 3 after the halving below; a zombie's 1.2 gives 1 / 2 = 0. If the roll fails,
			// coin keeps whatever value it already had.
			coin = (int)maxHP/2;
		}
		if (!GameUI.isCoinDoubler) {
			coin = coin / 2;
		}
		// add minimum coin
		if (coin < 1) {
			// An enemy left with 0 coins gets a 50-in-100 roll for a single coin.
			if (Common.Rnd(100) < 50) {
				coin = 1;
			}
		}
		
		if (name != "enemygnome") {
			// Both maxHP and the current hp take the ratio, so the enemy starts at full health.
			// For example, maxHP 14 with a ratio of 1.5 becomes 21.
			hp = (maxHP *= GameUI.aiHPRatio);
		}
		
		// setup
		// default move speed
		defaultWalkSpeed = walkSpeed;
		
		// Only empty animation names are filled. For example, the umberto's skeleton
		// "enemypoliana" gives "enemypolianawalk".
		if (walkAnim == string.Empty) walkAnim = skeleton + "walk";
		if (hurtAnim == string.Empty) hurtAnim = skeleton + "hurt";
		if (fallAnim == string.Empty) fallAnim = skeleton + "fall";
		
		// A state already set by the time initEnemy runs is kept, and newState is dropped.
		if (state == 0) {
			setState(newState);
		}
	}
	
	/// <summary>
	/// angToTarget points from the local player toward objLink, with sin on x and cos on z as in
	/// the routines below. The arrow appears 1 unit from the player along that line and 2 units up,
	/// turned to that heading in degrees. Example: objLink straight along +z from the player gives
	/// angle 0, so the arrow spawns at the player's position plus (0, 2, 1) with yaw 0.
	/// </summary>
	void spawnArrowGreen (GameObject objLink) {
		Vector3 posPlayer = Player.GetMyPlayer().pos;
		float angToTarget = Mathf.Atan2(objLink.transform.position.x - posPlayer.x, objLink.transform.position.z - posPlayer.z);
		
		posPlayer += new Vector3(Mathf.Sin(angToTarget) * 1.0f, 2, Mathf.Cos(angToTarget) * 1.0f);
		
		GameObject objNew = (GameObject)Instantiate(MapManager.GetInstance().spawnList[14], posPlayer, Quaternion.identity);
		objNew.transform.eulerAngles = new Vector3(0, angToTarget * (180/Mathf.PI), 0);
		
		print ("spawn green arrow! " + objNew);
	}
	
	private void doEnemyAnuburak () {
		// waiting target
		if (!targetObj || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 20 /*current ai*/) {
			stateFrame = 0;
			vel = Vector3.zero;
			return;
		}
		
		// re-select target
		if (stateFrame%60 == 1) {
			// if target is myplayer, set owner to my
			if (targetObj == Player.GetMyPlayer()) {
				ownerID = Common.getMyPlayerID();
			}
			// sync action with host
			if (ownerID == Common.getMyPlayerID()) {
				sendAction();
			}
		}
		
		// Bit 4 is CharacterController.CollisionFlags.Below, so this tests for ground contact; bit
		// 1, used below, is Sides.
		bool isGround = !(((int)control.collisionFlags & 4 /* flags for isGround */) == 0);
		// apply grabity
		grav.y = -0.03f;
		
		// create collider to detect next ground
		Vector3 nextPos = new Vector3(Mathf.Sin(angle) * 5, 1, Mathf.Cos(angle) * 5);
		
		// detect level ground
		float groundH = Common.getGroundHeight(pos + nextPos);
		
		// move
		if (isGround) {
			vel.x = Mathf.Sin(angle) * walkSpeed;
			vel.z = Mathf.Cos(angle) * walkSpeed;
			
			// check only 20 frame/tile
			if (stateFrame%20 == 1) {
				vel.y = -0.1f;
				
				// round angle around 45 dig
				float rAngle = 45 * Mathf.PI/180;
				
				int rnd = Common.Rnd(100, this);
				if (rnd < 10) {
					angle = angle+Mathf.PI/2;
				} else if (rnd < 20) {
					angle = angle-Mathf.PI/2;
				} else {
					angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
				}
				
				// change dir
				if (((int)control.collisionFlags & (1/*Side*/)) != 0) {
					angle = angle+(Mathf.PI/2);
				}
				
				// round
				angle = Mathf.RoundToInt(angle/rAngle) * rAngle;
				
				// throw
				if (pos.y < 2 && groundH > -10 && Common.getDist3(targetObj.pos - pos) > 4 && Common.getDist3(targetObj.pos - pos) < 6 && Common.Rnd(100, this) < 20) {
					angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
					vel.y = 0.7f;
					vel.x = Mathf.Sin(angle) * walkSpeed * 2;
					vel.z = Mathf.Cos(angle) * walkSpeed * 2;
					
					sendAction();
				}
			}
		}
		
		// set back state
		if (hurtFrame == Common.FrameCount()) {
			GetComponent<Animation>().Play(hurtAnim);
		}
		// Walking resumes 9 frames after a hit and again every 10 frames after that, since the
		// remainder cycles from 0 to 9.
		if ((Common.FrameCount()-hurtFrame)%10 == 9) {
			GetComponent<Animation>().Play(walkAnim);
		}
		
		// turn
		transform.eulerAngles = new Vector3(0, angle * (180/Mathf.PI), 0);
		
		// try to move from early beginning
		if (stateFrame > 60 && (((int)control.collisionFlags & (1/*Side*/)) != 0)) {
			setState(state);
		}
	}
	
	private void doEnemyShieldGuard () {
		// waiting target
		if (!targetObj || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 18 /*current ai*/) {
			stateFrame = 0;
			vel = Vector3.zero;
			return;
		}
		
		// re-select target
		if (stateFrame%60 == 1) {
			// if target is myplayer, set owner to my
			if (targetObj == Player.GetMyPlayer()) {
				ownerID = Common.getMyPlayerID();
			}
			// sync action with host
			if (ownerID == Common.getMyPlayerID()) {
				sendAction();
			}
		}
		
		// targetAngle is rerolled every 60 frames. A roll of 20 or less... more precisely, rolls
		// under 20 turn +90 degrees, under 40 turn -90, and under 90 face the target. The
		// remaining rolls keep the previous targetAngle. Wall contact overrides the roll, and the
		// result snaps to a multiple of 90 degrees.
		if (stateFrame%60 == 1) {
			// round angle around 90 dig
			float rAngle = 90 * Mathf.PI/180;
			
			// select random direction
			int rnd = Common.Rnd(100, this);
			if (rnd < 20) {
				targetAngle = angle+Mathf.PI/2;
			} else if (rnd < 40) {
				targetAngle = angle-Mathf.PI/2;
			} else if (rnd < 90) {
				// turn to player
				targetAngle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
			}
			
			// change dir
			if (((int)control.collisionFlags & (1/*Side*/)) != 0) {
				targetAngle = angle+(Mathf.PI/2);
			}
			
			// round
			targetAngle = Mathf.RoundToInt(targetAngle/rAngle) * rAngle;
		}
		
		// set back state
		if ((Common.FrameCount()-hurtFrame)%10 == 9) {
			GetComponent<Animation>().Play(walkAnim);
		}
		
		// ranged attack
		if ((stateFrame%60 == 0 && Common.Rnd(100, this) < 40)) {
			float calcAngle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
			calcAngle += -0.5f + Common.Rnd(1.0f, this);
			for (int i=-1; i<=1; i++) {
				float rotAngle = calcAngle + i * 0.6f;
				Vector3 calcPos = new Vector3(Mathf.Sin(rotAngle) * 0.5f, 0.8f, Mathf.Cos(rotAngle) * 0.5f);
				GameObj newObj = MapManager.GetInstance().spawnWeapon(this, pos + calcPos, 1);
				newObj.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
				newObj.angle = rotAngle;
			}
		}
		
		// turn
		angle = Common.turnTo(angle, targetAngle, 0.09f);
		transform.eulerAngles = new Vector3(0, angle * (180/Mathf.PI), 0);
		
		// up velocity
		vel.x = Mathf.Sin(angle) * walkSpeed;
		vel.z = Mathf.Cos(angle) * walkSpeed;
		vel.y = -0.1f;
		
		// around side if bump
		if (stateFrame > 60 && (((int)control.collisionFlags & (1/*Side*/)) != 0)) {
			setState(state);
		}
	}
}
