// Play in a stage: moving and shooting, enemies, combat and pickups, run from the start through
// example/. Enemies are put where a test needs them through the game's own spawn points.
using System;
using System.Linq;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Every stage test here starts from the same command script DungeonTests uses to reach stage
    /// 1. Some tests append more commands to it directly.
    /// </summary>
    public const string ToStage1 = DungeonTests.ToStage1;

    static float Flat(dynamic a, dynamic b) { return (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.z - b.z, 2)); }

    /// <summary>Fires a spawn point of enemy type eid near the hero, as MapManager fires them.</summary>
    internal static dynamic Spawn(GameRun game, int eid, float dx, float dz)
    {
        dynamic map = game.Call("MapManager", "GetInstance");
        dynamic hero = game.Call("Player", "GetMyPlayer");
        // Weak enemies that spawn near the checkpoint are removed at once; this one is wanted.
        dynamic far = game.Get("MapManager", "checkPointPos");
        far.x = 1000f;
        game.Set("MapManager", "checkPointPos", far);
        // The key is the spawn point's name, made from the hero's rounded x and z plus the
        // offsets. For example, a hero at (2.4, 0, -0.6) with dx 5 and dz 5 gives 7.4 and 4.4, so
        // the key is "ai_7_4". Math.Round sends exact halves to the even integer.
        string point = "ai_" + (int)Math.Round((float)hero.pos.x + dx) + "_" + (int)Math.Round((float)hero.pos.z + dz);
        // Registering the enemy type under that key is what receiveSpawn reads to decide what to
        // create at the point.
        map.spawnerMap[point] = eid;
        game.Call("Common", "GetInstance").receiveSpawn(game.Call("Common", "getMyPlayerID"), point);
        // The new enemy is stored under the point's own name, so callers get the live enemy and
        // can move, hurt or watch it directly.
        return map.objectMap[point];
    }

    /// <summary>The hero, down to 1 hp, takes an enemy's hit.</summary>
    internal static void Kill(GameRun game)
    {
        dynamic hero = game.Call("Player", "GetMyPlayer");
        // A type 0 enemy is placed two units to the hero's side.
        dynamic enemy = Spawn(game, 0, 2, 0);
        game.Run("frames 1");
        // With 1 hp left, the single onHurt from that enemy is enough to end the hero.
        hero.hp = 1f;
        hero.onHurt(enemy);
    }

    [Fact]
    public void TheHeroWalksOnTheGroundShootsThrowsAndCastsAndTheCameraFollows()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            dynamic hero = game.Call("Player", "GetMyPlayer");
            string world = game.Run("hold D 60\nworld");
            // Height near 0 and z exactly 0 show that D moved the hero purely sideways and kept it
            // on the ground.
            Assert.True(hero.pos.x > 3f && Math.Abs(hero.pos.y) < 0.1f && hero.pos.z == 0f, "D walks right on the ground");
            // The world dump prints the camera position, and its x must start with the hero's x to
            // one decimal, so the camera has followed.
            Assert.Contains("camera (" + ((float)hero.pos.x).ToString("F1"), world);
            float x = hero.pos.x;
            game.Run("hold UpArrow 60\nhold A 30");
            Assert.True(hero.pos.z > 3f && hero.pos.x < x - 1f && Math.Abs(hero.pos.y) < 0.1f, "up and A walk forward and left");

            dynamic zombie = Spawn(game, 0, 5, 5);
            game.Run("hold N 2");
            // The bearing to the zombie uses atan2 of the x difference over the z difference, so 0
            // degrees faces +z, as Unity's yaw does.
            float facing = (float)Math.Atan2(zombie.pos.x - hero.pos.x, zombie.pos.z - hero.pos.z) * 180f / (float)Math.PI;
            // The difference is folded into [-180, 180) before the 5-degree check. For yaw 350 and
            // bearing 5: 350 - 5 + 540 = 885, 885 % 360 = 165, and 165 - 180 = -15. The added 540
            // keeps the left operand positive, since C# % keeps the sign of a negative input.
            Assert.InRange(((float)hero.transform.eulerAngles.y - facing + 540f) % 360f - 180f, -5f, 5f);
            Assert.Contains("weapon24", game.Run("hold N 20\nworld"));

            // The B skill needs level 2, charge and ammo; magic needs its charge.
            game.Set("GameUI", "chargeRatioB", 1f);
            // The hero is still level 1 here, so a full B charge alone does not produce the
            // skill's object.
            world = game.Run("hold M 5\nworld");
            Assert.DoesNotContain("weapon33", world);
            // getMaxXP(1) is 300, so adding 301 XP takes the hero to level 2 with one point over.
            game.Call("GameUI", "addXP", (float)game.Call("GameUI", "getMaxXP", 1) + 1f);
            int ammo = game.Get("GameUI", "myAmmo");
            world = game.Run("hold M 5\nworld");
            Assert.Contains("weapon33", world);
            // A successful B skill spends exactly one ammo.
            Assert.Equal(ammo - 1, game.Get("GameUI", "myAmmo"));
            game.Set("GameUI", "chargeRatioC", 1f);
            // The extra 20 frames let the cast finish before its charge and object are checked.
            world = game.Run("hold B 5\nframes 20\nworld");
            Assert.True(game.Get("GameUI", "chargeRatioC") < 0.01f, "the cast used the charge");
            Assert.Contains("weapon37", world);

            // The turret stands through an enemy's touch.
            dynamic touch = Spawn(game, 0, 3, 0);
            // The enemy is set directly onto the turret, writing both the transform and pos, as
            // every move in these tests does.
            touch.transform.position = touch.pos = game.Call("UnityEngine.GameObject", "Find", "weapon33").transform.position;
            Assert.Contains("weapon33", game.Run("frames 5\nworld"));
        }
    }

    [Fact]
    public void EnemiesSpawnNearTheHeroRunTheirRoutinesAndABossWakes()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            dynamic map = game.Call("MapManager", "GetInstance");
            // Fired spawn points leave spawnerMap, so the count falling below this baseline shows
            // spawns happened along the walk.
            int waiting = map.spawnerMap.Count;
            game.Run("hold W 240");
            Assert.True(map.spawnerMap.Count < waiting, "walking on fired spawn points");

            // A goblin archer shoots at the hero; a spawner calls up enemies of the stage. The hero
            // is kept invulnerable meanwhile, so the spawner keeps finding it alive.
            dynamic hero = game.Call("Player", "GetMyPlayer");
            // invFrame is compared against the frame count (see the contact test, where it becomes
            // FrameCount plus invFrameHurt). A value this large keeps the hero invulnerable for
            // the whole test.
            hero.invFrame = 100000;
            dynamic archer = Spawn(game, 1, -4, 0);
            dynamic spawner = Spawn(game, 2, 4, 0);
            // Walls end the arrows, so the frames are watched a few at a time for the archer's own.
            bool shot = false;
            // Thirty checks of 10 frames each give the archer 300 frames to fire. A shot that hits
            // a wall may vanish between checks, so the test looks often.
            for (int i = 0; i < 30; i++)
            {
                game.Run("frames 10");
                if (Fired(game, archer, 1) > 0) shot = true;
            }
            Assert.True(shot, "the archer shoots");
            int called = 0;
            // Called-up enemies hang under the spawner's transform, so its direct children
            // carrying an Enemy component are counted.
            foreach (dynamic child in spawner.transform) if (child.GetComponent("Enemy") != null) called++;
            Assert.True(called > 0, "the spawner called up enemies");

            // Near its room the boss wakes with its intro and registers by name.
            dynamic baker = game.Call("UnityEngine.GameObject", "Find", "enemybaker").GetComponent("Enemy");
            // The hero is put 12 units back along the boss room's forward direction from the boss.
            // That is close enough to wake it.
            hero.transform.position = hero.pos = baker.transform.position - baker.transform.parent.forward * 12f;
            game.Run("frames 5");
            // A boss state is its base value plus an AI phase, here the intro.
            Assert.Equal(baker.ENEMYBAKER + baker.AIINTRO, baker.state);
            Assert.Equal("THE BAKER", game.Get("GameUI", "bossName"));
        }
    }

    /// <summary>The weapons of type weaponType under the map root that owner fired.</summary>
    static int Fired(GameRun game, dynamic owner, params int[] weaponType)
    {
        int n = 0;
        // Only direct children of the map root are scanned, so a weapon parented anywhere else is
        // not counted. An empty type list counts nothing.
        foreach (dynamic child in game.Get("MapManager", "rootRoom").transform)
        {
            dynamic w = child.GetComponent("Weapon");
            // A weapon counts when its objParent is the given owner and its weaponType is one of
            // the listed types. For example, Fired(game, knight, 17, 18) counts either of the
            // knight's two sword types.
            if (w != null && w.objParent == owner && Array.IndexOf(weaponType, (int)w.weaponType) >= 0) n++;
        }
        return n;
    }

    [Fact]
    public void TheKnightThrowsItsSwordTheBakerDropsCratesAndTheWormulonStaysOnTheFloor()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1 + "frames 300");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic knight = Spawn(game, 5, 0, 6);
            bool thrown = false;
            for (int i = 0; i < 20 && !thrown; i++)
            {
                // The hero is healed each round so it survives the 200 frames the knight may need
                // before throwing.
                hero.hp = hero.maxHP;
                game.Run("frames 10");
                thrown = Fired(game, knight, 17, 18) > 0;
            }
            Assert.True(thrown, "the knight throws its sword");

            // In its crate phase the baker drops a crate every 10 frames.
            dynamic baker = game.Call("UnityEngine.GameObject", "Find", "enemybaker").GetComponent("Enemy");
            hero.transform.position = hero.pos = baker.transform.position - baker.transform.parent.forward * 8f;
            game.Run("frames 5");
            // Setting the state directly starts the crate phase at once rather than waiting for
            // the boss to reach it.
            baker.setState(baker.ENEMYBAKER + baker.AIATTACK2);
            int crates = 0;
            for (int i = 0; i < 15; i++)
            {
                hero.hp = hero.maxHP;
                game.Run("frames 10");
                // Crates can leave the map root between checks, so the largest count seen at one
                // check is kept.
                crates = Math.Max(crates, Fired(game, baker, 11));
            }
            Assert.True(crates >= 2, "the baker drops crates");
            Assert.DoesNotContain("Exception", game.Log);
        }
        using (GameRun game = new GameRun())
        {
            // The second run starts fresh and unlocks stages with StageTests' script before
            // choosing map 8.
            game.Run(StageTests.Unlocked + "click mapbtn8\nframes 2\nclick btnstart\nframes 400");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic worm = game.Call("UnityEngine.GameObject", "Find", "enemywormulon").GetComponent("Enemy");
            dynamic near = worm.transform.position - worm.transform.parent.forward * 8f;
            // The target is dropped to floor height so the hero stands on the ground in front of
            // the worm.
            near.y = 0f;
            hero.transform.position = hero.pos = near;
            // Past its 300-frame intro it sinks onto the floor and no further, and shots reach it.
            for (int i = 0; i < 8; i++)
            {
                hero.hp = hero.maxHP;
                // Eight rounds of 50 frames, 400 in all, carry past the worm's 300-frame intro
                // while the hero keeps firing.
                game.Run("hold N 50");
            }
            Assert.InRange((float)worm.transform.position.y, -3f, 0f);
            Assert.True(worm.hp < worm.maxHP, "the wormulon takes a hit");
            Assert.DoesNotContain("Exception", game.Log);
        }
    }

    [Fact]
    public void TheRatKingsIntroRunsOutWithTheHeroAwayAndTheBossSpawnerWearsItselfOut()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(StageTests.Unlocked + "click mapbtn5\nframes 2\nclick btnstart\nframes 400");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic rat = game.Call("UnityEngine.GameObject", "Find", "enemyratking").GetComponent("Enemy");
            // The hero's starting position is kept so it can be sent back there after the boss
            // wakes.
            dynamic start = hero.transform.position;
            hero.transform.position = hero.pos = rat.transform.position - rat.transform.parent.forward * 12f;
            game.Run("frames 5");
            Assert.Equal(rat.ENEMYRATKING + rat.AIINTRO, rat.state);
            // Woken, it plays its 240-frame intro out though the hero has gone back to the start.
            hero.transform.position = hero.pos = start;
            game.Run("frames 240");
            // With the intro over, the state returns to the boss base value with no phase added.
            Assert.Equal(rat.ENEMYRATKING, rat.state);
        }
        using (GameRun game = new GameRun())
        {
            game.Run(StageTests.Unlocked + "click mapbtn3\nframes 2\nclick btnstart\nframes 400");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic spawner = game.Call("UnityEngine.GameObject", "Find", "enemyaborspawnerboss").GetComponent("Enemy");
            hero.transform.position = hero.pos = spawner.transform.position - spawner.transform.parent.forward * 12f;
            game.Run("frames 5");
            // Each minion costs the boss spawner 5 hp; the one that takes its last hp kills it.
            spawner.setState(spawner.ENEMYABORSPAWNER);
            spawner.hp = 5f;
            game.Run("frames 2");
            Assert.Equal(0f, (float)spawner.hp);
            Assert.Equal(spawner.S_DIE, spawner.state);
        }
    }

    [Fact]
    public void ShotsKillAnEnemyForXPAKillAndCoinsAndADeadHeroEndsTheGame()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            dynamic bones = Spawn(game, 21, 0, 5);
            game.Run("frames 2");
            // The skeleton's 14 max hp sets the XP floor checked below.
            Assert.Equal(14f, (float)bones.maxHP);
            int kills = game.Get("GameUI", "enermyKills");
            // The loop holds fire 30 frames at a time, for at most 10 rounds, and stops as soon as
            // the skeleton's hp reaches 0.
            for (int i = 0; i < 10 && bones.hp > 0; i++) game.Run("hold N 30");
            Assert.Equal(0f, (float)bones.hp);
            Assert.True(game.Get("GameUI", "enermyKills") > kills, "the kill counts");
            // myXP and myLevel are read at index 2, the myCharID SelectTests finds for the one
            // hero unlocked at the start.
            Assert.True(game.Get("GameUI", "myXP")[2] >= 14f, "the damage dealt is XP");
            // Only coin slots that exist and are active are counted, so the kill drops three
            // coins.
            Assert.Equal(3, ((object[])game.Get("GameUI", "coins")).Count(c => c != null && ((dynamic)c).activeSelf));

            // Once its start invulnerability is over, a hero with 1 hp dies at an enemy's touch.
            dynamic hero = game.Call("Player", "GetMyPlayer");
            // The 300 frames run past the hero's start invulnerability, so the following touch can
            // hurt it.
            game.Run("frames 300");
            hero.hp = 1f;
            Spawn(game, 0, 2, 0);
            string screen = game.Run("frames 200\nworld\nscreen");
            Assert.Contains("state GAMEOVER", screen);
            Assert.Contains("uibutton btnContinueCoins", screen);
        }
    }

    [Fact]
    public void TouchingItemsCollectsCoinsKeysTheCheckpointAndPowerUps()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic coin = game.Call("GameUI", "GetInstance").getCoin();
            // The pooled coin is placed 3 units above the hero so it falls onto it.
            coin.transform.position = hero.transform.position + game.Get("UnityEngine.Vector3", "up") * 3f;
            // Clearing isInit and calling Start again makes the pickup set itself up anew at its
            // new position.
            coin.GetComponent("Pickup").isInit = false;
            coin.SetActive(true);
            coin.GetComponent("Pickup").Start();
            string world = game.Run("frames 60\nworld");
            // The run starts with 100 coins, so one pickup shows 101.
            Assert.Contains("coins 101 keys 0", world);
            Assert.Equal(1f, game.Get("stageClear", "coins"));
            Assert.False(coin.activeSelf);

            foreach (string item in new[] { "pickupkey", "flag" })
            {
                dynamic target = game.Call("UnityEngine.GameObject", "Find", item);
                // Key first, then the flag. Each is given 30 frames to be collected before the
                // next move.
                hero.transform.position = hero.pos = target.transform.position;
                game.Run("frames 30");
            }
            Assert.Equal(1, game.Get("GameUI", "keyCount"));
            Assert.Equal((float)game.Call("UnityEngine.GameObject", "Find", "flag").transform.position.z, (float)game.Get("MapManager", "checkPointPos").z);

            // The power-ups raise the loadout and hand it to the hero.
            dynamic map = game.Call("MapManager", "GetInstance");
            // Each item is created on the hero, and 30 frames pass so it is picked up before the
            // next one appears.
            foreach (int i in new[] { 3, 7, 1 })
            {
                dynamic item = game.Call("UnityEngine.Object", "Instantiate", map.itemList[i], hero.transform.position, game.Get("UnityEngine.Quaternion", "identity"));
                game.Run("frames 30");
            }
            Assert.Equal(2, game.Get("GameUI", "myWeaponLV"));
            Assert.Equal(1, game.Get("GameUI", "myPetID1"));
            Assert.Equal(1, game.Get("GameUI", "myHomingID"));
            Assert.Equal(2, (int)hero.weaponLV);
            Assert.Equal(1, (int)hero.petType1);
        }
    }

    [Fact]
    public void ContactHurtsOncePerInvulnerabilityAndOnlyFromAnOpposingTeam()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1 + "frames 300");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            // A skeleton (14 hp) lives through a touch of the hero.
            dynamic bones = Spawn(game, 21, 6, 6);
            game.Run("frames 2");
            // The enemy's sphere collider is the touch the hero reacts to, so it is sent to the
            // hero's trigger handler directly.
            dynamic enemyTouch = bones.GetComponent("SphereCollider");
            hero.hp = hero.maxHP;
            // Zeroing invFrame ends any leftover invulnerability, so the first touch must hurt.
            hero.invFrame = 0;
            float hp = hero.hp;
            GameRun.Send(hero, "OnTriggerEnter", enemyTouch);
            Assert.Equal(hp - (float)bones.damage, (float)hero.hp, 3);
            // A hurt hero stays invulnerable until the current frame count plus invFrameHurt.
            Assert.Equal((int)game.Call("Common", "FrameCount") + (int)hero.invFrameHurt, (int)hero.invFrame);
            // Within the invulnerability a second touch does nothing to the hero; the enemy takes it.
            float enemyHp = bones.hp;
            // The enemy's own invulnerability is cleared so the hero's touch can hurt it.
            bones.invFrame = 0;
            GameRun.Send(hero, "OnTriggerEnter", enemyTouch);
            GameRun.Send(bones, "OnTriggerEnter", hero.GetComponent("CharacterController"));
            Assert.Equal(hp - (float)bones.damage, (float)hero.hp, 3);
            Assert.True((float)bones.hp < enemyHp, "touching the invulnerable hero hurts the enemy");
            // A negative team (an item) never deals damage.
            dynamic coin = game.Call("GameUI", "GetInstance").getCoin();
            hero.invFrame = 0;
            // The coin's collider has a negative team, so even with invulnerability cleared the
            // hero's hp stays where the first hit left it.
            GameRun.Send(hero, "OnTriggerEnter", coin.GetComponent("SphereCollider"));
            Assert.Equal(hp - (float)bones.damage, (float)hero.hp, 3);
        }
    }

    [Fact]
    public void XPCarriesOverALevelAndStopsAtTheLevelLimit()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            // Level 1 needs 300 XP, so 350 gives level 2 with 50 carried over.
            game.Call("GameUI", "addXP", 350f);
            Assert.Equal(2, game.Get("GameUI", "myLevel")[2]);
            Assert.Equal(50f, game.Get("GameUI", "myXP")[2], 3);
            // With the level set to 11, a large XP gain leaves the level at 11 and XP at 0.
            game.Get("GameUI", "myLevel")[2] = 11;
            game.Call("GameUI", "addXP", 5000f);
            Assert.Equal(11, game.Get("GameUI", "myLevel")[2]);
            Assert.Equal(0f, game.Get("GameUI", "myXP")[2]);
        }
    }
}
