/*
 * A Unity component that holds the shared combat, state and movement data for characters, enemies
 * and other game objects. Start sets health, spawn position and name when the object appears.
 * setState is the one path for changing state: it clears motion, and on entering dieState it drops
 * coins, records the death with the map manager and locks the state. Trigger contacts are routed
 * into onHurt and onAttack, which take off health, start invulnerability and the hurt flash, and
 * switch to the hurt or die state, sending the change out through sendAction. The flash, cripple
 * and dim effects tint materials and then restore them from the colours initFlash captured, read
 * back in the same renderer and material order.
 */
using System;
using UnityEngine;

public class GameObj : MonoBehaviour
{
	public static int S_COIN = 15;

	public static int S_COINEATEN = 16;

	public float hp;

	public float maxHP;

	public int[] stats = new int[4];

	public float damage;

	public float baseDamage;

	public int hurtTime = 10;

	/// <summary>
	/// Multiplier on every incoming hit: updateCripple raises it to 1.3 (1.1 for bosses) and sets
	/// it back to 1 when the cripple ends.
	/// </summary>
	public float hurtRatio = 1f;

	public float scale;

	public int charID;

	public int enemyType = -1;

	public int helpTeamID;

	public int fallPoint;

	public int maxFallPoint;

	public int fallDamage;

	public int spawnFrame;

	public int spawnID;

	public int endFrame;

	public float weaponResistance = 1f;

	public bool isFireball;

	public bool isBullet;

	public int attackFrame;

	public int hurtFrame;

	/// <summary>
	/// Frame number until which trigger hits are ignored; onHurt sets it to the current frame plus
	/// invFrameHurt.
	/// </summary>
	public int invFrame;

	public int teamID;

	public int lockStateFrame;

	public int invFrameHurt;

	/// <summary>
	/// Walk speed factor while crippled: 0.4 leaves 40% of defaultWalkSpeed.
	/// </summary>
	public float crippleRatio = 0.4f;

	/// <summary>
	/// State entered when hp reaches zero; onHurt only switches to it when it is above 0. The
	/// default of 11 matches S_DIE.
	/// </summary>
	public int dieState = 11;

	public string objectID;

	public string ownerID;

	public string targetID;

	public string nickName;

	public string headText;

	public float alpha = 1f;

	/// <summary>
	/// Countdown that updateFlash decrements each call; the tint and restore steps fall on
	/// multiples of 5.
	/// </summary>
	public int flashFrame;

	public int crippleFrame;

	public int headTextFrame;

	public string walkAnim = string.Empty;

	public string fallAnim = string.Empty;

	public string hurtAnim = string.Empty;

	public string hitSound;

	public string dieSound;

	public string attackSound;

	public float weaponDamageRatio;

	public bool isBoss;

	public bool isSpawn;

	public Vector3 hurtPos;

	public Vector3 validPos;

	public float myDamage;

	private MeshRenderer[] render;

	/// <summary>
	/// Original material colours, one slot per material in renderer order, with room for up to 200.
	/// </summary>
	private Color[] colorList;

	public int state;

	public int prevState;

	public int defaultState;

	public int stateFrame;

	public int hurtState;

	public int fallState;

	public int introState;

	public int phaseFrame;

	public int waitState;

	public int prevDefaultState;

	public Vector3 spawnPos;

	public Vector3 pos;

	public Vector3 vel;

	public Vector3 velDamp;

	public Vector3 euler;

	public Vector3 grav;

	public Vector3 steer;

	public Vector3 targetPos;

	public Vector3 spin;

	public Vector3 grow;

	public int weaponType;

	public int weaponLV;

	public int rndID;

	public Vector3 hurtImpact;

	public float angle;

	public float walkSpeed;

	public float targetAngle;

	public float fadeSpeed;

	public float startAngle;

	public float defaultWalkSpeed;

	public GameObj targetObj;

	public int petType1;

	public int petType2;

	public GameObj[] objPet = new GameObj[2];

	public int coinPercent = 30;

	public int homingType;

	public int level;

	public GameObject objLink;

	public GameObject objLink2;

	public GameObject objLink3;

	public GameObject objLink4;

	public GameObj objParent;

	public GameObject objDie;

	public GameObject fxDie;

	public CharacterController control;

	public bool isInit;

	public int AIINTRO = 1;

	public int AIDEATH = 2;

	public int AIHURT = 3;

	public int AIATTACK1 = 4;

	public int AIATTACK2 = 5;

	public int AIATTACK3 = 6;

	public int AIATTACK4 = 7;

	public int AIATTACK5 = 8;

	public int AIATTACK6 = 9;

	private static float coinKill;

	/// <summary>
	/// Per-instance state ids; the static S_COIN (15) and S_COINEATEN (16) fill the gaps in the
	/// numbering.
	/// </summary>
	public int S_WALKTO = 1;

	public int S_JUMP = 2;

	public int S_ATTACK = 3;

	public int S_DROP = 4;

	public int S_HURT = 5;

	public int S_STAND = 9;

	public int S_SHOOT = 10;

	public int S_DIE = 11;

	public int S_ACTIVATE = 12;

	public int S_AROUNDWALL = 13;

	public int S_BOMB = 14;

	public int S_WAIT = 17;

	public int S_SPLASH = 18;

	public int S_MAGIC = 19;

	public int S_CHESTLOCKED = 20;

	public int S_SPIKES = 21;

	public int S_MIDBOSSWAIT = 22;

	public int S_MIDBOSSINTRO = 23;

	public int S_BOSSBUBBLING = 24;

	public int S_BOSSBUBBLINGSMALL = 25;

	public int S_ITEMFLY = 26;

	public int ENEMYTROOP1 = 1000;

	public int ENEMYZAMBARBONE = 1010;

	public int ENEMYREBEL1 = 1020;

	public int S_SPAWNER1 = 1030;

	public int S_SPAWNERDIE = 1040;

	public int S_SPAWNERHURT = 1050;

	public int S_SPAWNER1SPAWN = 1060;

	public int ENEMYWATCHER1 = 1070;

	public int ENEMYBROCK = 1080;

	public int ENEMYSHIELDGUARD = 1090;

	public int ENEMYANUBURAK = 1100;

	public int TURRET1 = 1110;

	public int ENEMYBAKER = 1120;

	public int SKELETONTURRET1 = 1140;

	public int ENEMYSKAVENGER = 1200;

	public int ENEMYWALLACE = 1210;

	public int ENEMYBAT1 = 1220;

	public int TURRETCLASSIC1 = 1230;

	public int TURRETGAS1 = 1240;

	public int ENEMYSPECTRE = 1250;

	public int ENEMYPOLIANA = 1260;

	public int ENEMYUMBERTO = 1270;

	public int ENEMYGIANTRAT = 1280;

	public int ENEMYVAMPIREBAT = 1290;

	public int ENEMYRATKING = 1300;

	public int ENEMYWORMULON = 1310;

	public int ENEMYSPECTRE2 = 1320;

	public int TURRETWALL1 = 1330;

	public int ENEMYSLIME = 1340;

	public int BOMBBARREL1 = 1350;

	public int ENEMYKNIGHT = 1360;

	public int ENEMYSHMEENUS = 1370;

	public int ENEMYGNOME = 1380;

	public int ENEMYWIZARD = 1390;

	public int ENEMYHUNTER = 1400;

	public int ENEMYTREANT = 1410;

	public int ENEMYSERPENT = 1420;

	public int ENEMYBARKER = 1430;

	public int ENEMYDEATH = 1440;

	public int ENEMYGOGAMEL = 1450;

	public int ENEMYCRAB = 1460;

	public int ENEMYSCHNOODLE = 1470;

	public int ENEMYABORSPAWNER = 1480;

	public int ENEMYABOR = 1490;

	public int ENEMYMAGNEMMAR = 1500;

	public int ENEMYTOM = 1510;

	public int ENEMYCYCLONIUS = 1520;

	public int BREAKABLECRATE = 1530;

	public int ENEMYPROPHET = 1540;

	public int ENEMYSHMEENUSSMALL = 1550;

	public int ENEMYSQUID = 1560;

	/// <summary>
	/// Number of coins dropped on death; setState sets it to 0 once they are spawned.
	/// </summary>
	public int coin;

	public int skinID;

	public int maxLives;

	public bool isOtherPlayer;

	private ParticleSystem[] childrenParticleSystem;

	private bool isInitFlash;

	public void Start()
	{
		// Cached here so GetSystem can search it later without walking the hierarchy again.
		childrenParticleSystem = GetComponentsInChildren<ParticleSystem>();
		control = GetComponent<CharacterController>();
		if ((bool)control)
		{
			control.enabled = true;
		}
		// Strips instance suffixes so name checks such as "shield" match, e.g. "Crate_02 (Clone)"
		// becomes "Crate_02 ", then "Crate", then "Crate".
		base.name = base.name.Split('(')[0];
		base.name = base.name.Split('_')[0];
		base.name = base.name.Split(' ')[0];
		hp = maxHP;
		pos = (spawnPos = base.transform.position);
		// Degrees to radians, e.g. a yaw of 90 gives π/2.
		startAngle = base.transform.eulerAngles.y / 180f * (float)Math.PI;
		if (baseDamage == 0f)
		{
			damage = (baseDamage = 1f);
		}
		// Seed taken from the spawn position, e.g. x 3.7 and z -10.2 sum to -6.5, truncate to -6,
		// giving 6.
		rndID = Mathf.Abs((int)(base.transform.position.x + base.transform.position.z));
		spawnFrame = Common.FrameCount() + 1;
	}

	public void initFlash()
	{
		// Runs only once, so the colours captured are those from before any tint, and later
		// restores return to them.
		if (!isInitFlash)
		{
			isInitFlash = true;
			colorList = new Color[200];
			render = GetComponentsInChildren<MeshRenderer>();
			int num = 0;
			for (int i = 0; i < render.Length; i++)
			{
				for (int j = 0; j < render[i].materials.Length; j++)
				{
					colorList[num++] = render[i].materials[j].color;
				}
			}
		}
	}

	public void sendAction()
	{
		// Sends the current state.
		sendAction(state);
	}

	public void sendAction(int s)
	{
		Common.GetInstance().sendAction(this, s);
	}

	private ParticleSystem GetSystem(string systemName)
	{
		// Returns the first child particle system with a matching name, or null; it depends on
		// Start having filled the array.
		ParticleSystem[] array = childrenParticleSystem;
		foreach (ParticleSystem particleSystem in array)
		{
			if (particleSystem.name == systemName)
			{
				return particleSystem;
			}
		}
		return null;
	}

	public void setState(int newState)
	{
		if (newState == S_SPAWNER1SPAWN)
		{
			ParticleSystem system = GetSystem("Lightning Spark");
			if ((bool)system)
			{
				system.Play();
			}
		}
		// Saved before state is overwritten so callers can tell which state was left.
		prevState = state;
		prevDefaultState = defaultState;
		// Checks the state being left, so renderers are switched back on when leaving the splash
		// state.
		if (state == S_SPLASH)
		{
			MeshRenderer[] componentsInChildren = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].enabled = true;
			}
			if (GetComponent<MeshRenderer>() != null)
			{
				GetComponent<MeshRenderer>().enabled = true;
			}
		}
		state = newState;
		// Every transition starts from rest: velocity, steering and gravity are cleared and
		// velDamp is set to (1,1,1).
		vel = Vector3.zero;
		stateFrame = 0;
		steer = Vector3.zero;
		grav = Vector3.zero;
		velDamp = new Vector3(1f, 1f, 1f);
		if (state == dieState)
		{
			Common.PlayDieSound(dieSound);
			GameUI.enermyKills++;
			if (coin > 0)
			{
				// Drops at most GameUI.MaxCoinIndex coins; a null from the pool skips that coin
				// without ending the loop.
				for (int j = 0; j < coin; j++)
				{
					if (j >= GameUI.MaxCoinIndex)
					{
						break;
					}
					GameObject coin = GameUI.GetInstance().getCoin();
					if (coin == null)
					{
						continue;
					}
					Pickup component = coin.GetComponent<Pickup>();
					if ((bool)component && (bool)coin && (bool)coin.transform)
					{
						Pickup pickup = component;
						// Raises the coin 2 units and offsets x by 2(a-b) and z by 2(d-c) using
						// four random values, so each offset falls between -2 and 2; e.g. a 0.75
						// and b 0.25 give x +1.
						Vector3 vector = base.transform.position + Vector3.up * 2f - Vector3.left * UnityEngine.Random.value * 2f + Vector3.left * UnityEngine.Random.value * 2f - Vector3.forward * UnityEngine.Random.value * 2f + Vector3.forward * UnityEngine.Random.value * 2f;
						coin.transform.position = vector;
						pickup.pos = vector;
						// Clearing isInit and calling Start again makes the pooled pickup set
						// itself up once more at its new position.
						component.isInit = false;
						coin.SetActive(true);
						component.Start();
					}
				}
				// Zeroed so that entering the die state again drops no more coins.
				coin = 0;
			}
			hp = 0f;
			// Holds the die state for 120 frames from now.
			lockStateFrame = Common.FrameCount() + 120;
			MapManager.GetInstance().addDead(objectID);
		}
	}

	public virtual void onHelp(GameObj objAttack)
	{
		if (!isOtherPlayer)
		{
			print(Common.FrameCount() + "onHelp from " + objAttack.name);
		}
	}

	public virtual void onGaveHelp(GameObj objProne)
	{
	}

	public virtual void onHurt(GameObj objAttack)
	{
		// Hits are ignored when either side is a remote player or the attacker does no damage.
		if (objAttack.isOtherPlayer || isOtherPlayer || !(objAttack.damage > 0f))
		{
			return;
		}
		hurtPos = objAttack.transform.position;
		float num = hp;
		// Resistance applies only when the attacker has a weapon ratio. E.g. damage 10, hurtRatio
		// 1.3, resistance 0.5 and ratio 1 take 6.5 off hp, while myDamage still grows by 13.
		float num2 = ((objAttack.weaponDamageRatio > 0f) ? (weaponResistance * objAttack.weaponDamageRatio) : 1f);
		hp -= objAttack.damage * hurtRatio * num2;
		myDamage += objAttack.damage * hurtRatio;
		if (teamID != 1)
		{
			GameUI.addXP(objAttack.damage * hurtRatio);
		}
		if (hp <= 0f)
		{
			// On a killing blow only the hp that was left counts towards GameUI.myDamage.
			if (teamID == 2)
			{
				GameUI.myDamage += num;
			}
			if (dieState > 0)
			{
				setState(dieState);
				sendAction();
			}
		}
		else
		{
			if (this == Player.GetMyPlayer())
			{
				// Shows the rounded hit and the remaining health over the local player's head,
				// e.g. "-13 (37)".
				headText = "-" + Mathf.RoundToInt(objAttack.damage * hurtRatio) + " (" + hp + ")";
				headTextFrame = 1;
			}
			if (teamID == 2)
			{
				GameUI.myDamage += objAttack.damage;
			}
			if (teamID == 1 && GetComponent<Player>() != null)
			{
				Common.PlayForcedSound("char" + GameUI.getCharName(charID) + "hurt" + Common.Rnd(3));
			}
			else
			{
				Common.PlayShotSound(hitSound);
			}
			hurtFrame = Common.FrameCount() + 1;
			invFrame = Common.FrameCount() + invFrameHurt;
			// Integer division rounds invFrameHurt down to a multiple of 5, e.g. 12 gives 5 + 10 =
			// 15. The flash is only extended when 5 or fewer frames of it remain.
			int num3 = 5 + invFrameHurt / 5 * 5;
			if (flashFrame <= 5)
			{
				flashFrame += num3;
			}
			if (hurtState > 0 && objAttack.damage > 0f)
			{
				setState(hurtState);
				sendAction();
			}
		}
	}

	public virtual void onAttack(GameObj objProne)
	{
		// Records the frame after the current one as the last hit landed.
		attackFrame = Common.FrameCount() + 1;
	}

	public void setDim(bool dim)
	{
		// render and colorList must be filled before either branch reads them.
		initFlash();
		if (dim)
		{
			for (int i = 0; i < render.Length; i++)
			{
				for (int j = 0; j < render[i].materials.Length; j++)
				{
					_ = render[i].materials[j].color;
					Color black = Color.black;
					render[i].material.color = black;
				}
			}
			return;
		}
		// Restores the colours in the same renderer and material order initFlash used to record
		// them.
		int num = 0;
		for (int num2 = 0; num2 < render.Length; num2++)
		{
			for (int k = 0; k < render[num2].materials.Length; k++)
			{
				render[num2].material.color = colorList[num++];
			}
		}
	}

	public void updateFlash()
	{
		initFlash();
		// E.g. starting from 15, the tint is applied at 12 and 7 and the colours are restored at
		// 10 and 5, which makes the flicker.
		flashFrame--;
		if (flashFrame % 5 == 2)
		{
			for (int i = 0; i < render.Length; i++)
			{
				if ((bool)render[i] && render[i].materials != null)
				{
					for (int j = 0; j < render[i].materials.Length; j++)
					{
						Color color = render[i].materials[j].color;
						// Green and blue are pushed past 1, which gives an overbright tint.
						Color color2 = new Color(color.r, color.g + 2f, color.b + 1f, 1f);
						render[i].material.color = color2;
					}
				}
			}
		}
		if (flashFrame % 5 != 0)
		{
			return;
		}
		int num = 0;
		for (int num2 = 0; num2 < render.Length; num2++)
		{
			if ((bool)render[num2] && render[num2].materials != null)
			{
				for (int k = 0; k < render[num2].materials.Length; k++)
				{
					render[num2].materials[k].color = colorList[num++];
				}
			}
		}
	}

	public void updateCripple()
	{
		crippleFrame--;
		// Every fifth frame the slow speed, higher damage taken and green tint are applied again.
		if (crippleFrame % 5 == 0)
		{
			walkSpeed = defaultWalkSpeed * crippleRatio;
			hurtRatio = 1.3f;
			if (isBoss)
			{
				hurtRatio = 1.1f;
			}
			for (int i = 0; i < render.Length; i++)
			{
				for (int j = 0; j < render[i].materials.Length; j++)
				{
					_ = render[i].materials[j].color;
					Color color = new Color(0.7f, 1.3f, 0.7f, 1f);
					render[i].material.color = color;
				}
			}
		}
		// At zero the speed, hurtRatio and colours go back to their defaults, in the same call
		// that applied the tint at that frame.
		if (crippleFrame == 0)
		{
			walkSpeed = defaultWalkSpeed;
			hurtRatio = 1f;
			int num = 0;
			for (int num2 = 0; num2 < render.Length; num2++)
			{
				for (int k = 0; k < render[num2].materials.Length; k++)
				{
					render[num2].material.color = colorList[num++];
				}
			}
		}
	}

	private void OnTriggerEnter(Collider col)
	{
		GameObj component = col.gameObject.GetComponent<GameObj>();
		Player component2 = col.gameObject.GetComponent<Player>();
		// A contact with a shield counts as an attack landing on the shield's Player, and no
		// damage is dealt.
		if (component != null && component.name == "shield")
		{
			onAttack(component2);
			return;
		}
		if (component == null)
		{
			// Colliders on child objects fall back to the GameObj on a parent.
			component = col.gameObject.GetComponentInParent<GameObj>();
		}
		// When the other collider is a player on another team whose invulnerability has run out,
		// this object hurts the player. This only happens when this object's teamID is not
		// negative.
		if (component2 != null && component.teamID != teamID && component2.invFrame < Common.FrameCount() && teamID >= 0)
		{
			component2.onHurt(this);
			onAttack(component2);
		}
		else if (component != null && component.teamID != teamID && invFrame < Common.FrameCount() && component.teamID >= 0)
		{
			onHurt(component);
			component.onAttack(this);
		}
	}
}
