/*
 * Runs projectiles and area effects one physics step at a time. Each FixedUpdate increments
 * stateFrame and moves the object by vel, through its controller or by shifting the transform. It
 * then applies gravity and damping and calls the behavior routine picked by weaponType. Most
 * routines set up motion on stateFrame 1 and steer or toggle colliders on later frames. They end
 * by spawning an effect or a follow-up weapon through MapManager and calling removeObject, or by
 * Destroy once a frame limit passes. Start adds each instance to the static weaponList and
 * OnDestroy takes it out, and contacts run IsHit unless weaponType is in lastingTypes.
 */
using System.Collections;
using UnityEngine;
using Rewired;

public class Weapon : GameObj {
    #region Variables (private)
    /// <summary>
    /// Cached in Start so doShot can hide the sprite on its first frame.
    /// </summary>
    private SpriteRenderer spriteRenderer;
    #endregion

    /// <summary>
    /// Shared registry of live weapons, filled in Start and emptied in OnDestroy. ArrayList holds
    /// untyped entries, so readers must cast.
    /// </summary>
    public static ArrayList weaponList = new ArrayList();

    /// <summary>
    /// Pets, turrets, rings, walls, bubbles, lightning and heal zones last through their contacts.
    /// </summary>
    static readonly int[] lastingTypes = { 7, 33, 34, 35, 36, 38, 39, 44, 45, 46, 47, 49, 50 };

    #region Lifecycle
    /// <summary>
    /// Fills in defaults for values left at zero. hp 0 becomes 1, so a single onAttack call drains
    /// it and zeroes damage. walkSpeed 0 becomes 0.12.
    /// </summary>
    void Start() {
        base.Start();
        
        weaponList.Add(this);

        // Unit damping means FixedUpdate keeps vel unchanged until a behavior such as
        // doBakerFlame, doPolianaBall, doAlyssaWall or doTomBomb sets its own factors.
        velDamp = new Vector3(1, 1, 1);

        if (hp == 0) {
            hp = 1;
        }

        if (walkSpeed == 0) {
            walkSpeed = 0.12F;
        }

        // The object's name, not weaponType, selects spike behavior. Setting state to S_SPIKES
        // makes FixedUpdate call doSpikes on top of any type handler.
        if (name == "areaSpikes") {
            defaultState = state = S_SPIKES;
        }

        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    public void OnDestroy() {
        weaponList.Remove(this);
    }
    #endregion

    #region Functions (public)
    #region On Event Handlers
    /// <summary>
    /// Runs with the object passed in as objProne after the base handling.
    /// </summary>
    public override void onAttack(GameObj objProne) {
        base.onAttack(objProne);

        // hp counts down once per call, and reaching zero sets damage to 0 so later contacts do no
        // harm. For example, hp 1 drops to 0 on the first call. An hp already at 0 is left alone.
        if (hp > 0) {
            hp--;

            if (hp <= 0) {
                damage = 0;
            }
        }

        // Types 34 and 45, handled by doBishopRing, mark the other object with crippleFrame 300.
        // This is their only effect, because doBishopRing keeps damage at 0.
        if (weaponType == 34 || weaponType == 45) {
            objProne.crippleFrame = 300;
        }

        if (attackSound != null) {
            Common.PlaySound(attackSound);
        }
    }
    #endregion

    #region Other
    /// <summary>
    /// Handles types 20 to 31, and stateFrame 1 sets the launch. Speed 0.4 runs along angle, with
    /// sin for x and cos for z, so angle 0 heads along +z. Lifetime is 12 plus weaponLV, so
    /// weaponLV 3 gives 15.
    /// </summary>
    void doShot() {
        if (stateFrame == 1) {
            attackSound = "hit1";
            vel.x = Mathf.Sin(angle) * 0.4F;
            vel.z = Mathf.Cos(angle) * 0.4F;
            transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
            endFrame = 12 + Mathf.RoundToInt(weaponLV * 1);
            // These four types get a shorter life: weaponLV 3 gives 7 + 3 = 10 frames.
            if (weaponType == 20 || weaponType == 23 || weaponType == 26 || weaponType == 29) {
                endFrame = 7 + weaponLV * 1;
            }

            // A parent at level 5 or above adds 4 frames. For types 29 to 31 this bonus is
            // overwritten by the block below.
            if (objParent != null && objParent.level >= 5) {
                endFrame += 4;
            }

            spriteRenderer.enabled = false;

            // Types 29 and up replace both speed and lifetime. Speed becomes 0.3 and lifetime 15 +
            // round(weaponLV × 1.3), so weaponLV 3 gives 15 + 4 = 19.
            if (weaponType >= 29) {
                vel.x = Mathf.Sin(angle) * 0.3F;
                vel.z = Mathf.Cos(angle) * 0.3F;
                endFrame = 15 + Mathf.RoundToInt(weaponLV * 1.3F);
            }

            // A parent with charID 2 fires 1.5× faster for a 1.5× shorter life, rounded up. For
            // example, 19 frames become ceil(12.67) = 13, so travel distance stays about the same.
            if (objParent && objParent.charID == 2) {
                vel.x *= 1.5F;
                vel.z *= 1.5F;
                endFrame = Mathf.CeilToInt(endFrame / 1.5F);
            }
        }

        // The sprite stays hidden for frames 1 and 2, then appears.
        if (stateFrame == 3) {
            GetComponentInChildren<SpriteRenderer>().enabled = true;
        }

        // Overrides the frame-1 facing with a spin of 25 degrees per frame.
        if (weaponType >= 29) {
            transform.eulerAngles = new Vector3(90, stateFrame * 25, 0);
        }

        // Ends when stateFrame reaches endFrame exactly, or when attackFrame equals the current
        // global frame count. IsHit parents its blast under rootRoom, so nothing happens while
        // rootRoom is null.
        if (stateFrame == endFrame || Common.FrameCount() == attackFrame) {
            if (MapManager.rootRoom != null) {
                IsHit();
            }
        }
    }

    /// <summary>
    /// Spawns the objDie blast carrying this weapon's team and current damage, then removes this
    /// weapon. Also reached from both Unity collision callbacks, so any contact ends a
    /// projectile; the lastingTypes stay.
    /// </summary>
    void IsHit() {
        GameObject objFX = TrashMan.spawn(objDie, transform.position, Quaternion.identity);
        FX fx = objFX.GetComponent<FX>();
        fx.teamID = teamID;
        fx.baseDamage = fx.damage = damage;
        // Blast size defaults to 0.4. Type 4 grows by 0.1 per weaponLV, so level 3 gives 0.6.
        float scale = 0.4F;
        if (weaponType == 4) {
            scale = 0.3F + weaponLV * 0.1F;
        }

        fx.transform.localScale = new Vector3(scale, scale, scale);
        objFX.transform.SetParent(MapManager.rootRoom.transform);
        MapManager.GetInstance().removeObject(this);
    }

    /// <summary>
    /// Used by types 1 and 19. The target is chosen once, on frame 1, and a preset endFrame is
    /// kept, with 300 used when none was given.
    /// </summary>
    void doBolt() {
        if (stateFrame == 1) {
            if (weaponType == 1) {
                transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
            }

            targetObj = MapManager.GetInstance().getClosestEnemy(this);
            if (endFrame == 0) {
                endFrame = 300;
            }
        }

        // Horizontal velocity is rewritten from angle every frame, so FixedUpdate's damping never
        // builds up on x and z.
        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;

        // Touch control slows these bolts to 80 percent.
        if (GameUI.isTouchControl) {
            vel.x *= 0.8F;
            vel.z *= 0.8F;
        }

        // With a target, vertical speed steers toward 1 unit above the target's y at ±0.1 per
        // frame, and is 0 when the heights match exactly. Without a target, vel.y is left to
        // gravity.
        if (targetObj != null) {
            vel.y = 0;
            if (pos.y > targetObj.pos.y + 1) {
                vel.y = -0.1F;
            }

            if (pos.y < targetObj.pos.y + 1) {
                vel.y = 0.1F;
            }
        }

        // A side hit on the controller or a matching attackFrame spawns spawnList[2] at this spot
        // and removes the bolt. The return skips the lifetime check for this frame.
        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().spawnList[2], transform.position, Quaternion.identity);
                objFX.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        // Destroy is used here instead of MapManager's removeObject once the bolt outlives
        // endFrame.
        if (stateFrame > endFrame) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 2: a straight bolt with a fixed 300-frame life and no vertical tracking.
    /// </summary>
    void doBolt2() {
        if (stateFrame == 1) {
            transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);

            // A walkSpeed of exactly 0.13 is raised to 0.18 on launch, and other speeds stay as
            // they are.
            if (walkSpeed == 0.13F) {
                walkSpeed = 0.18F;
            }

            targetObj = MapManager.GetInstance().getClosestEnemy(this);
        }

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;


        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().spawnList[2], transform.position, Quaternion.identity);
                objFX.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        if (stateFrame > 300) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles types 0 and 51.
    /// </summary>
    void doBombExplosion() {
        if (stateFrame == 1) {
            Common.PlayForcedSound("boom1");
        }

        // For team 2, damage is reset to baseDamage every frame. The sphere collider is switched
        // off after frame 20, so it can only hit during its first 20 frames. Other teams keep
        // whatever damage they were given.
        if (teamID == 2) {
            damage = baseDamage;
            if (stateFrame > 20) {
                GetComponent<SphereCollider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Handles types 32 and 43. The damage ratio is reapplied every frame.
    /// </summary>
    void doBomb() {
        weaponDamageRatio = 0.7F;

        // A lob: 0.4 up with gravity −0.025 reaches its peak after 16 frames and falls back to
        // launch height around frame 32, moving 0.2 sideways per frame.
        if (stateFrame == 1) {
            Common.PlayForcedSound("swoosh0");
            vel.x = Mathf.Sin(angle) * 0.2F;
            vel.z = Mathf.Cos(angle) * 0.2F;
            vel.y = 0.4F;
            grav.y = -0.025F;

            // Non-team-2 bombs multiply baseDamage by 3.5 below level 7 and by 4.5 from level 7.
            // For example, baseDamage 2 becomes 7 or 9.
            if (teamID != 2) {
                if (level < 7) {
                    damage = baseDamage * 3.5F;
                } else {
                    damage = baseDamage * 4.5F;
                }
            }
        }

        // FixedUpdate moves the bomb before calling this, so collisionFlags describe this frame's
        // move. Landing or hitting a wall spawns explosion type 0 below level 7, or type 51 from
        // level 7.
        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0) || ((control.collisionFlags & CollisionFlags.CollidedBelow) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObj go = null;
                if (level < 7) {
                    go = MapManager.GetInstance().spawnWeapon(this, pos, 0);
                } else {
                    go = MapManager.GetInstance().spawnWeapon(this, pos, 51);
                }

                go.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        if (stateFrame > 400) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 14. This lob is gentler: 0.07 up against −0.003 gravity peaks after about 23
    /// frames, and always spawns explosion type 0.
    /// </summary>
    private void doRatkingBomb() {
        if (stateFrame == 1) {
            Common.PlayForcedSound("swoosh0");
            vel.x = Mathf.Sin(angle) * 0.14F;
            vel.z = Mathf.Cos(angle) * 0.14F;
            vel.y = 0.07F;
            grav.y = -0.003F;

            if (teamID != 2) {
                damage = baseDamage * 4;
            }
        }

        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0) || ((control.collisionFlags & CollisionFlags.CollidedBelow) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObj go = null;
                go = MapManager.GetInstance().spawnWeapon(this, pos, 0);

                go.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        if (stateFrame > 400) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 15. It launches at walkSpeed and, on impact, scatters type-1 bolts instead of
    /// exploding.
    /// </summary>
    private void doRatkingBomb2() {
        if (stateFrame == 1) {
            Common.PlayForcedSound("swoosh0");
            vel.x = Mathf.Sin(angle) * walkSpeed;
            vel.z = Mathf.Cos(angle) * walkSpeed;
            vel.y = 0.04F;
            grav.y = -0.002F;

            if (teamID != 2) {
                damage = baseDamage * 4;
            }
        }

        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0) || ((control.collisionFlags & CollisionFlags.CollidedBelow) != 0)) {
            if (MapManager.rootRoom != null) {
                // Steps of 45 degrees (about 0.785 rad) give i = 0, 0.785 … 5.498, for 8 bolts.
                // The next value, about 6.283, fails the < 6.2 test, so the 360-degree direction
                // is not added again on top of 0.
                for (float i = 0; i < 6.2f; i += 45 * Mathf.Deg2Rad) {
                    // Type 1 runs doBolt, which rebuilds velocity from angle and walkSpeed every
                    // frame. That is why each child gets its own angle and a speed of 0.08.
                    GameObj go = MapManager.GetInstance().spawnWeapon(this, pos, 1);
                    go.angle = i;
                    go.walkSpeed = 0.08F;
                    go.transform.eulerAngles = new Vector3(90, i * 180 / Mathf.PI, 0);
                    go.transform.SetParent(MapManager.rootRoom.transform);
                }

                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        if (stateFrame > 400) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 7. It requires objParent. angle is a fixed offset added to the parent's angle,
    /// so the orb keeps its slot 1.4 units from the parent and 1 unit up as the parent turns.
    /// </summary>
    void doOrb1() {
        float objAngle = angle + objParent.angle;
        Vector3 newPos = new Vector3(Mathf.Sin(objAngle) * 1.4F, 1, Mathf.Cos(objAngle) * 1.4F);
        pos = objParent.pos + newPos;
        transform.position = pos;

        // On frames 1, 61, 121 and so on, an orb that is no longer the parent's objPet[0] or
        // objPet[1] removes itself.
        if (stateFrame % 60 == 1 && objParent.objPet[0] != this && objParent.objPet[1] != this) {
            MapManager.GetInstance().removeObject(this);
        } else {
            // The parent's weaponType mod 3 picks the firing period: 40 for remainder 2, 70 for 0,
            // and 60 for 1. For a non-negative type only one branch can match. Shots fire where
            // FrameCount mod period is 0 or 10, so there are two per period.
            if (objParent.weaponType % 3 == 2 && Common.FrameCount() % 40 < 20 && Common.FrameCount() % 10 == 0) {
                // Fires only while the parent is in S_SHOOT, or is the local player holding
                // kPressA. Each shot is the parent's own weaponType, launched from the orb along
                // the parent's angle.
                if (objParent.state == objParent.S_SHOOT || (objParent == Player.GetMyPlayer() && Player.GetMyPlayer().kPressA > 0)) {
                    GameObj go = MapManager.GetInstance().spawnWeapon(this, pos, objParent.weaponType);
                    go.angle = objParent.angle;
                }
            }

            if (objParent.weaponType % 3 == 0 && Common.FrameCount() % 70 < 20 && Common.FrameCount() % 10 == 0) {
                if (objParent.state == objParent.S_SHOOT || (objParent == Player.GetMyPlayer() && Player.GetMyPlayer().kPressA > 0)) {
                    GameObj go = MapManager.GetInstance().spawnWeapon(this, pos, objParent.weaponType);
                    go.angle = objParent.angle;
                }
            }

            if (objParent.weaponType % 3 == 1 && Common.FrameCount() % 60 < 20 && Common.FrameCount() % 10 == 0) {
                if (objParent.state == objParent.S_SHOOT || (objParent == Player.GetMyPlayer() && Player.GetMyPlayer().kPressA > 0)) {
                    GameObj go = MapManager.GetInstance().spawnWeapon(this, pos, objParent.weaponType);
                    go.angle = objParent.angle;
                }
            }
        }
    }

    /// <summary>
    /// Handles types 8, 37 and 48. Life is 120 frames. Starting speed is 0.07, or 0.12 for type 37.
    /// </summary>
    void doHoming1() {
        if (stateFrame == 1) {
            targetObj = MapManager.GetInstance().getClosestEnemy(this);
            endFrame = 120;
            walkSpeed = 0.07F;

            if (weaponType == 37) {
                walkSpeed = 0.12F;
            }
        }

        // Steering runs every fifth frame (1, 6, 11, …), and a lost target is searched for again.
        // walkSpeed is the third argument to Common.turnTo, or walkSpeed × 1.5 for type 37, so
        // that argument grows as the missile speeds up.
        if (stateFrame % 5 == 1) {
            if (targetObj == null) {
                targetObj = MapManager.GetInstance().getClosestEnemy(this);
            }

            if (targetObj != null) {
                float targetAngle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                if (weaponType == 37) {
                    angle = Common.turnTo(angle, targetAngle, walkSpeed * 1.5F);
                } else {
                    angle = Common.turnTo(angle, targetAngle, walkSpeed);
                }
                

                transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
            }
        }

        // Type 37 gains 0.01 per frame until it passes 0.5, which takes about 38 frames from 0.12.
        // Other types gain 0.003 with no cap, reaching 0.07 + 0.36 = 0.43 by frame 120.
        if (weaponType == 37) {
            if (walkSpeed < 0.5F) {
                walkSpeed += 0.01F;
            }
        } else {
            walkSpeed += 0.003F;
        }

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;

        if (stateFrame == endFrame || Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX;
                if (weaponType == 4) {
                    objFX = (GameObject)Instantiate(MapManager.GetInstance().fxList[0], transform.position, Quaternion.identity);
                    GameObj fx = objFX.GetComponent<GameObj>();
                    fx.teamID = teamID;
                    fx.baseDamage = fx.damage = damage;
                    float scale = 0.5F + weaponLV * 0.15F;
                    fx.transform.localScale = new Vector3(scale, scale, scale);
                } else {
                    objFX = (GameObject)Instantiate(MapManager.GetInstance().spawnList[2], transform.position, Quaternion.identity);
                }

                objFX.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
            }
        }
    }

    /// <summary>
    /// Handles type 10: a slow homing shot that starts at 0.04 and gains 0.001 per frame until it
    /// passes 0.25, about 210 frames.
    /// </summary>
    private void doHoming2() {
        if (stateFrame == 1) {
            targetObj = MapManager.GetInstance().getClosestEnemy(this);
            endFrame = 300;
            walkSpeed = 0.04f;
        }

        if (stateFrame % 5 == 1) {
            if (targetObj != null) {
                float targetAngle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                // The turn argument grows with speed: 0.05 + 0.04 × 0.2 = 0.058 at launch, and
                // about 0.1 at the speed cap.
                angle = Common.turnTo(angle, targetAngle, 0.05f + walkSpeed * 0.2f);

                transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
            }
        }

        if (walkSpeed < 0.25F) {
            walkSpeed += 0.001F;
        }

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;
        vel.y = 0;
        if (targetObj != null && pos.y < targetObj.pos.y + 1) {
            vel.y = 0.1f;
        }

        if (targetObj != null && pos.y > targetObj.pos.y + 1) {
            vel.y = -0.1f;
        }

        // Gravity is cleared, so vel.y comes only from the ±0.1 tracking toward 1 unit above the
        // target.
        grav.y = 0;
        // Besides the timeout, an attackFrame match or a wall hit, a hurtFrame equal to the
        // current frame count also ends it. That case alone plays boom2.
        if (Common.FrameCount() == hurtFrame || stateFrame == endFrame || Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().fxList[0], transform.position, Quaternion.identity);
                GameObj fx = objFX.GetComponent<GameObj>();

                // The spawned effect's sphere collider, if it has one, is switched off, while
                // damage and team are still copied to it.
                SphereCollider coll = fx.GetComponent<SphereCollider>();
                if (coll != null) {
                    coll.enabled = false;
                }

                fx.teamID = teamID;
                fx.baseDamage = fx.damage = damage;

                if (Common.FrameCount() == hurtFrame) {
                    Common.PlaySound("boom2");
                }

                objFX.transform.SetParent(MapManager.rootRoom.transform);
                objFX.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

                MapManager.GetInstance().removeObject(this);
            }
        }
    }

    /// <summary>
    /// Handles type 9. Frame 1 sets a forward velocity, a strong −0.5 downward push and a size of
    /// 0.5 plus RndReal(0.7F).
    /// </summary>
    void doBakerFlame() {
        if (stateFrame == 1) {
            transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
            vel.x = Mathf.Sin(angle) * walkSpeed;
            vel.z = Mathf.Cos(angle) * walkSpeed;
            vel.y = -0.5F;
            scale = 0.5F + Common.RndReal(0.7F);
            pos.x = pos.x + (-0.2F + Common.RndReal(0.4F));
            pos.z = pos.z + (-0.2F + Common.RndReal(0.4F));
            // Horizontal damping of 0.97 leaves about 6 percent of the launch speed by frame 90,
            // since 0.97^90 ≈ 0.064.
            velDamp = new Vector3(0.97F, 1, 0.97F);
        }

        // The flame spins 6 degrees per frame and grows 0.5 percent per frame, about 1.57× over
        // its 90 frames.
        transform.eulerAngles = new Vector3(0, stateFrame * 6, 0);
        scale *= 1.005F;
        transform.localScale = new Vector3(scale, scale, scale);

        if (stateFrame > 90) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 11. On frame 10 the crate starts falling at −0.1 with gravity −0.02.
    /// </summary>
    void doBakerCrate() {
        if (stateFrame == 10) {
            pos.y -= 10.0F;
            vel.y = -0.1F;
            grav.y = -0.02F;
        }

        // After landing the controller is disabled, so this block and the landing sound run only
        // once. Damage stops, the object moves to layer 0, its box collider is switched off, and
        // zero vel and grav keep it still under FixedUpdate's direct transform movement.
        if (control.enabled) {
            bool impactFlag = ((control.collisionFlags & CollisionFlags.CollidedBelow) != 0);

            if (impactFlag) {
                if (damage > 0) {
                    Common.PlaySound("enemybakercrateland");
                }

                damage = 0;
                gameObject.layer = 0;
                BoxCollider coll = GetComponent<BoxCollider>();
                if (coll.enabled) {
                    coll.enabled = false;
                }

                control.enabled = false;
                vel = Vector3.zero;
                grav = Vector3.zero;
            }
        }

        // The landed crate stays until frame 540, then is removed.
        if (stateFrame > 540) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles type 12. It moves straight at walkSpeed with a slow 0.3-degree-per-frame turn of its
    /// model.
    /// </summary>
    void doPolianaBall() {
        if (stateFrame == 1) {
            vel.x = Mathf.Sin(angle) * walkSpeed;
            vel.z = Mathf.Cos(angle) * walkSpeed;
            vel.y = 0;
            scale = 0.35F;
        }

        transform.eulerAngles = new Vector3(0, stateFrame * 0.3f, 0);

        // From frame 110 the controller is off, so FixedUpdate moves the transform directly with
        // no collision checks.
        if (stateFrame == 110) {
            control.enabled = false;
        }

        // After frame 120 the ball grows 1.5 percent per frame from 0.35 until it reaches 0.7,
        // about 47 frames. Damping of 0.4 per frame brings it to a stop, and it is destroyed after
        // frame 360.
        if (stateFrame > 120 && scale < 0.7F) {
            scale *= 1.015F;
            velDamp = new Vector3(0.4F, 1, 0.4F);
        }

        transform.localScale = new Vector3(scale, scale, scale);

        if (stateFrame > 360) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Homing ball like doHoming2 but capped at 0.12 speed; without a target it flies straight.
    /// </summary>
    void doVampireBatBall() {
        if (stateFrame == 1) {
            targetObj = MapManager.GetInstance().getClosestEnemy(this);
            endFrame = 300;
            walkSpeed = 0.04f;
        }

        if (stateFrame % 5 == 1 && targetObj != null) {
            float targetAngle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
            angle = Common.turnTo(angle, targetAngle, 0.05f + walkSpeed * 0.23f);
        }

        // The model spins 15 degrees per frame. Speed rises from 0.04 by 0.002 per frame to the
        // cap in about 40 frames.
        transform.eulerAngles = new Vector3(0, stateFrame * 15, 0);

        if (walkSpeed < 0.12F) {
            walkSpeed += 0.002F;
        }

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;
        vel.y = 0;
        if (targetObj != null && pos.y > targetObj.pos.y + 1) {
            vel.y = -0.1F;
        }
        if (targetObj != null && pos.y < targetObj.pos.y + 1) {
            vel.y = 0.1F;
        }

        grav.y = 0;
        if (stateFrame == endFrame || Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().fxList[0], transform.position, Quaternion.identity);
                GameObj fx = objFX.GetComponent<GameObj>();
                fx.teamID = teamID;
                fx.baseDamage = fx.damage = damage;

                if (Common.FrameCount() == hurtFrame) {
                    Common.PlaySound("boom2");
                }

                objFX.transform.SetParent(MapManager.rootRoom.transform);
                objFX.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

                MapManager.GetInstance().removeObject(this);
            }
        }
    }

    /// <summary>
    /// Handles types 17 and 18. It flies straight at 0.09 while spinning. vel.y is zeroed every
    /// frame, cancelling any gravity, and walls do not stop it.
    /// </summary>
    void doKnightAxe() {
        if (stateFrame == 1) {
            endFrame = 150;
            walkSpeed = 0.09f;
        }

        transform.eulerAngles = new Vector3(0, stateFrame * 15, 0);

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;
        vel.y = 0;

        // It ends only by timeout at frame 150 or by an attackFrame match, leaving a half-scale
        // fxList[0] effect with its team and damage.
        if (stateFrame == endFrame || Common.FrameCount() == attackFrame) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().fxList[0], transform.position, Quaternion.identity);
                GameObj fx = objFX.GetComponent<GameObj>();
                fx.teamID = teamID;
                fx.baseDamage = fx.damage = damage;

                if (Common.FrameCount() == hurtFrame) {
                    Common.PlaySound("boom2");
                }

                objFX.transform.SetParent(MapManager.rootRoom.transform);
                objFX.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

                MapManager.GetInstance().removeObject(this);
            }
        }
    }

    /// <summary>
    /// Handles types 35 and 46. Frame 1 places the wall 10 frames' travel ahead. For example,
    /// walkSpeed 0.12 gives vel 0.084 and a 0.84-unit jump. Damping of 0.95 then lets it slide
    /// about 20 × 0.084 ≈ 1.7 more units.
    /// </summary>
    private void doAlyssaWall() {
        if (stateFrame == 1) {
            vel.x = Mathf.Sin(angle) * walkSpeed * 0.7F;
            vel.z = Mathf.Cos(angle) * walkSpeed * 0.7F;
            vel.y = 0;
            velDamp = new Vector3(0.95f, 0.95f, 0.95f);

            transform.position = pos = pos + vel * 10;
        }

        // Switching the box collider off and on again every 20 frames restarts its contacts, so
        // something that stays inside can be struck again.
        if (stateFrame % 20 == 1) {
            GetComponent<BoxCollider>().enabled = false;
            GetComponent<BoxCollider>().enabled = true;
        }

        // The wall lasts 270 frames, or 330 from level 7.
        int wallEndFrame = level < 7 ? Mathf.RoundToInt(270) : Mathf.RoundToInt(330);
        if (stateFrame == wallEndFrame) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles types 34 and 45. The collider is on only for frames 1, 6, 11 and so on, switched off
    /// the next step, so contacts can register once per 5 frames.
    /// </summary>
    void doBishopRing() {
        if (stateFrame % 5 == 1) {
            GetComponent<SphereCollider>().enabled = true;
        }

        if (stateFrame % 5 == 2) {
            GetComponent<SphereCollider>().enabled = false;
        }

        // Damage is held at 0 every frame, so the ring's contact effect is the crippleFrame set in
        // onAttack.
        damage = 0;

        if (stateFrame == 300) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles types 33 and 44. The turret stays put, re-picks the closest enemy every 10 frames,
    /// and turns its "gun" child toward it when within 14 units.
    /// </summary>
    private void doEdricTurret()
    {
        if (stateFrame % 10 == 1)
        {
            targetObj = MapManager.GetInstance().getClosestEnemy(this);

            if (targetObj && Common.getDist3(targetObj.pos, pos) < 14)
            {
                angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                Transform gun = transform.Find("gun");
                
                gun.eulerAngles = new Vector3(0, angle * 180 / Mathf.PI, 0);
            }
        }


        // Fires on frames where stateFrame mod 6 is 1 within the first 45 of each 60. That gives
        // 1, 7, 13, 19, 25, 31, 37 and 43, for 8 shots per cycle. The range is checked again,
        // because the target may have moved since it was aimed at.
        if (stateFrame % 6 == 1 && stateFrame % 60 < 45 && targetObj && Common.getDist3(targetObj.pos, pos) < 14)
        {
            Transform gun = transform.Find("gun");
            GameObj go = null;
            // Below level 7 it fires type 24 at 0.6 × baseDamage; from level 7 it fires type 23 at
            // 0.7 ×. For example, baseDamage 10 gives 6 or 7.
            if (level < 7) {
                go = MapManager.GetInstance().spawnWeapon(this, gun.position, 24);
                go.damage = go.baseDamage = baseDamage * 0.6f;
            } else {
                go = MapManager.GetInstance().spawnWeapon(this, gun.position, 23);
                go.damage = go.baseDamage = baseDamage * 0.7f;
            }
            go.angle = angle;
            go.transform.eulerAngles = new Vector3(0, angle * 180 / Mathf.PI, 0);
            Common.PlayShotSound("charedricshoot" + Common.Rnd(3));
        }

        // At frame 420 it leaves an fxList[7] effect at its position, not parented to rootRoom,
        // and removes itself.
        if (stateFrame == 7 * 60)
        {
            GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().fxList[7]);
            objFX.transform.position = transform.position;
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles types 36 and 47. hp is reset to 99 every frame, so onAttack never drains it to zero.
    /// </summary>
    private void doDuberryBubble() {
        hp = 99;

        GameObj player = Player.GetMyPlayer();
        // Within 9 units, the local player's invFrame is pushed to two frames past the current
        // count on every frame.
        if (player && Common.getDist3(player.pos, pos) < 9) {
            player.invFrame = Common.FrameCount() + 2;
        }

        // Growth runs to frame 9 below level 8, where stateFrame / 60 ends at 0.15. From level 8
        // it runs to frame 12, where stateFrame / 10 ends at 1.2. Damage is set to 0.5 only during
        // these frames.
        if (level < 8 && stateFrame <= 9) {
            damage = 0.5F;
            float scale = stateFrame / 60F;
            transform.localScale = new Vector3(scale, 1, scale);
        }

        if (level >= 8 && stateFrame <= 12) {
            damage = 0.5F;
            float scale = stateFrame / 10F;
            transform.localScale = new Vector3(scale, 1, scale);
        }

        weaponDamageRatio = 0.7F;

        // Every 120 frames all sphere colliders are off for one step and back on the next, which
        // restarts their contacts.
        if (stateFrame % 120 == 0) {
            SphereCollider[] coll = GetComponents<SphereCollider>();
            for (int i = 0; i < coll.Length; i++) {
                coll[i].enabled = false;
            }
        }

        if (stateFrame % 120 == 1) {
            SphereCollider[] coll = GetComponents<SphereCollider>();
            for (int i = 0; i < coll.Length; i++) {
                coll[i].enabled = true;
            }
        }

        if (stateFrame == 480) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles types 38 and 49: fixed damage of 0.5 and an invFrame shield ten frames ahead for the
    /// local player within 9 units.
    /// </summary>
    void doBishopLightning() {
        hp = 99;

        damage = 0.5F;
        weaponDamageRatio = 0.7F;

        GameObj player1 = Player.GetMyPlayer();
        if (player1 && Common.getDist3(player1.pos, pos) < 9) {
            player1.invFrame = Common.FrameCount() + 10;
        }

        // The collider is on for three steps in every 30: on at frames 1, 31, …, and off at 4, 34,
        // ….
        if (stateFrame % 30 == 1) {
            GetComponent<SphereCollider>().enabled = true;
        }

        if (stateFrame % 30 == 4) {
            GetComponent<SphereCollider>().enabled = false;
        }

        // The lightning lasts 240 frames, or 340 from level 8.
        int lightningEndFrame = level < 8 ? 240 : 340;
        if (stateFrame == lightningEndFrame) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles types 39 and 50. It does 2 damage during the first 10 frames and nothing after.
    /// </summary>
    void doAlyssaHeal() {
        hp = 99;

        damage = stateFrame > 10 ? 0 : 2;
        weaponDamageRatio = 1;

        GameObj player = Player.GetMyPlayer();
        // Heals on frames 1, 61, 121 and so on, if the local player is alive and within 8 units.
        // hp rises by 6, capped at maxHP, and headTextFrame 1 restarts the label.
        if (stateFrame % 60 == 1 && player && Common.getDist3(player.pos, pos) < 8 && player.hp > 0) {
            player.hp += 6;
            if (player.hp > player.maxHP) {
                player.hp = player.maxHP;
            }
            player.headTextFrame = 1;
            player.headText = "+7 (" + player.hp + ")";
        }

        // Ending at frame 242 allows 5 heals (1 through 241). Ending at 302 from level 8 allows a
        // 6th at 301.
        int healEnd = level < 8 ? 242 : 302;
        if (stateFrame == healEnd) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles type 40. It has no team and no damage, and grows by one unit of width per frame at
    /// height 10 until removed at frame 25.
    /// </summary>
    void doClear() {
        teamID = 0;
        damage = 0;
        transform.localScale = new Vector3(stateFrame, 10, stateFrame);

        if (stateFrame >= 25) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Handles type 41. A walkSpeed of exactly 0.13 is raised to 0.2. A low lob with horizontal
    /// damping of 0.93 slides about 0.2 / 0.07 ≈ 2.9 units before stopping.
    /// </summary>
    void doTomBomb() {
        if (stateFrame == 1) {
            Common.PlayForcedSound("swoosh0");

            if (walkSpeed == 0.13F) {
                walkSpeed = 0.2F;
            }

            vel.x = Mathf.Sin(angle) * walkSpeed;
            vel.z = Mathf.Cos(angle) * walkSpeed;
            vel.y = 0.03F;
            grav.y = -0.003F;
            velDamp.x = velDamp.z = 0.93F;
        }

        // At frame 120 it resets its facing and zeroes angle before passing itself to spawnWeapon
        // for type 42, then removes itself.
        if (stateFrame == 120) {
            angle = 0;
            Common.PlayForcedSound("bomb");
            transform.eulerAngles = new Vector3(0, 0, 0);
            GameObj go = MapManager.GetInstance().spawnWeapon(this, pos, 42);
            go.transform.SetParent(MapManager.rootRoom.transform);
            MapManager.GetInstance().removeObject(this);
        }

        if (stateFrame > 400) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 42, which only lives for 60 frames.
    /// </summary>
    private void doCrossBomb() {
        if (stateFrame > 60) {
            MapManager.GetInstance().removeObject(this);
        }
    }

    /// <summary>
    /// Runs by state, not weaponType. The box collider is off for one step every 30 frames, which
    /// restarts its contacts.
    /// </summary>
    void doSpikes() {
        if (stateFrame % 30 == 1) {
            GetComponent<BoxCollider>().enabled = false;
        }

        if (stateFrame % 30 == 2) {
            GetComponent<BoxCollider>().enabled = true;
        }
    }

    /// <summary>
    /// Handles type 52. Speed starts at 0.05 and, after frame 30, rises by 0.001 per frame until it
    /// passes 0.1.
    /// </summary>
    void doCycloniusBolt() {
        if (stateFrame == 1) {
            walkSpeed = 0.05f;
        }

        if (stateFrame > 30 && walkSpeed < 0.1F) {
            walkSpeed += 0.001F;
        }

        // On frames 30, 140, 250 and so on, the direction to the closest enemy is snapped to the
        // nearest multiple of π/2. For example, 1.0 rad becomes 1.0 / 1.571 ≈ 0.64, which rounds
        // to 1, giving π/2. The bolt therefore travels along the axes. Without a target,
        // targetAngle keeps its old value.
        if (stateFrame % 110 == 30) {
            targetObj = MapManager.GetInstance().getClosestEnemy(this);
            if (targetObj) {
                targetAngle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                var pi_2 = Mathf.PI / 2;
                targetAngle = Mathf.RoundToInt(targetAngle / pi_2) * pi_2;
            }
        }

        // Every third frame it turns toward targetAngle, with walkSpeed × 2 as the step argument.
        if (stateFrame % 3 == 1) {
            angle = Common.turnTo(angle, targetAngle, walkSpeed * 2);
            transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
        }

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;

        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().spawnList[2], transform.position, Quaternion.identity);
                objFX.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        if (stateFrame > 500) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles type 53: a straight shot at 0.16 that ends on a wall hit, an attackFrame match or
    /// after frame 300.
    /// </summary>
    void doCycloniusLaser() {
        if (stateFrame == 1) {
            transform.eulerAngles = new Vector3(90, angle * 180 / Mathf.PI, 0);
            walkSpeed = 0.16F;
            targetObj = MapManager.GetInstance().getClosestEnemy(this);
        }

        vel.x = Mathf.Sin(angle) * walkSpeed;
        vel.z = Mathf.Cos(angle) * walkSpeed;

        // The x scale flips every two frames (frames mod 4 of 0 and 1 are normal, 2 and 3 are
        // mirrored), which makes the laser flicker.
        if (stateFrame % 4 < 2) {
            transform.localScale = new Vector3(1, 1, 1);
        } else {
            transform.localScale = new Vector3(-1, 1, 1);
        }

        if (Common.FrameCount() == attackFrame || ((control.collisionFlags & CollisionFlags.CollidedSides) != 0)) {
            if (MapManager.rootRoom != null) {
                GameObject objFX = (GameObject)Instantiate(MapManager.GetInstance().spawnList[2], transform.position, Quaternion.identity);
                objFX.transform.SetParent(MapManager.rootRoom.transform);
                MapManager.GetInstance().removeObject(this);
                return;
            }
        }

        if (stateFrame > 300) {
            Destroy(gameObject);
        }
    }
    #endregion
    #endregion

    #region Functions (protected)
    /// <summary>
    /// Nothing runs until MapManager is ready or while the object is inactive, so stateFrame stays
    /// frozen during those times.
    /// </summary>
    void FixedUpdate() {
        if (!MapManager.isReady) return;
        if (!gameObject.GetActive()) return;

        // Incremented before any handler runs, so each handler's first call sees stateFrame 1.
        stateFrame++;

        // The controller path reports collisionFlags for the handlers. The direct transform path,
        // used once a handler disables the controller, checks no collisions.
        if (control != null && control.enabled && transform.gameObject.GetActive()) {
            control.Move(vel);
        } else {
            transform.position += vel;
        }

        // pos is synced after the move. Gravity and damping change vel only afterward, so a
        // velocity set by a handler takes effect on the next step.
        pos = transform.position;
        vel.y += grav.y;
        vel.x *= velDamp.x;
        vel.y *= velDamp.y;
        vel.z *= velDamp.z;

        // handle specific shot types
        if (weaponType == 0 || weaponType == 51) {
            doBombExplosion();
        }

        if (weaponType == 1) {
            doBolt();
        }

        if (weaponType == 2) {
            doBolt2();
        }

        if (weaponType >= 20 && weaponType <= 31) {
            doShot();
        }

        //Baker
        if (weaponType == 7) {
            doOrb1();
        }

        if (weaponType == 8) {
            doHoming1();
        }

        if (weaponType == 9) {
            doBakerFlame();
        }

        if (weaponType == 10) {
            doHoming2();
        }

        if (weaponType == 11) {
            doBakerCrate();
        }

        //Poliana
        if (weaponType == 12) {
            doPolianaBall();
        }

        //Vampire Bat
        if (weaponType == 13) {
            doVampireBatBall();
        }

        //Ratking
        if (weaponType == 14) {
            doRatkingBomb();
        }

        if (weaponType == 15) {
            doRatkingBomb2();
        }

        //Knight
        if (weaponType == 17 || weaponType == 18) {
            doKnightAxe();
        }

        if (weaponType == 19) {
            doBolt();
        }

        if (weaponType == 32 || weaponType == 43) {
            doBomb();
        }

        if (weaponType == 33 || weaponType == 44) {
            doEdricTurret();
        }

        if (weaponType == 34 || weaponType == 45) {
            doBishopRing();
        }

        if (weaponType == 35 || weaponType == 46) {
            doAlyssaWall();
        }

        if (weaponType == 36 || weaponType == 47) {
            doDuberryBubble();
        }

        if (weaponType == 37 || weaponType == 48) {
            doHoming1();
        }

        if (weaponType == 38 || weaponType == 49) {
            doBishopLightning();
        }

        if (weaponType == 39 || weaponType == 50) {
            doAlyssaHeal();
        }

        if (weaponType == 40) {
            doClear();
        }

        if (weaponType == 41) {
            doTomBomb();
        }

        if (weaponType == 42) {
            doCrossBomb();
        }

        if (weaponType == 52) {
            doCycloniusBolt();
        }

        if (weaponType == 53) {
            doCycloniusLaser();
        }
 
        // handle other state-based behaviors
        if (state == S_SPIKES) {
            doSpikes();
        }
    }

    /// <summary>
    /// Array.IndexOf returns −1 when weaponType is not in lastingTypes, and only then does a
    /// contact end the weapon. The collider passed in is never examined.
    /// </summary>
    void OnTriggerEnter(Collider col) {
        if (System.Array.IndexOf(lastingTypes, weaponType) < 0) IsHit();
    }

    void OnCollisionEnter(Collision collision) {
        if (System.Array.IndexOf(lastingTypes, weaponType) < 0) IsHit();
    }
    #endregion
}
