/*
 * Per-frame AI for several enemy kinds of the Enemy partial class. Each do* routine tests the
 * combined state value (a kind constant plus an offset such as AIINTRO, AIATTACK1 or AIDEATH) and
 * runs the matching branch. Branches time their actions with stateFrame modulo counters and with
 * absolute Common.FrameCount() deadlines held in invFrame, endFrame and phaseFrame. Transitions go
 * through setState, and attack branches return to defaultState. Some sendAction calls are gated on
 * ownerID matching the local player ID, and some branches first claim ownerID when the local
 * player is the target. Children, projectiles, items and effects are created through MapManager,
 * and a few branches push player objects directly through their control's Move.
 */
using UnityEngine;

public partial class Enemy : Character {

    /// <summary>
    /// Drives three roles with one routine. The hidden intro waits for a target and, for a boss,
    /// holds 300 frames. The spawner emits a type-31 child every actionDur frames and, as a boss,
    /// pays 5 hp per child. The spawned walker grows, walks straight, turns 90 degrees on side hits
    /// and removes itself at its endFrame.
    /// </summary>
    void doAbor() {
        if (state == ENEMYABORSPAWNER + AIINTRO) {
            GetComponentInChildren<MeshRenderer>().enabled = false;

            // Forcing stateFrame back to 0 while no target is within 30 units freezes the intro
            // countdown, so the boss intro only plays out with a player nearby.
            if (targetObj == null || Common.getDist3(pos, targetObj.pos) > 30) {
                stateFrame = 0;
                return;
            }
            // stateFrame == 1 matches only the first counted frame, so the boss bar and the forced
            // sound fire once per intro.
            if (isBoss && stateFrame == 1) {
                GameUI.setBoss(this, "THE DEATHLY TANGO");
                Common.PlayForcedSound("enemyaborintro");
            }
            // endFrame is reused here as the intro length. A boss leaves after 300 frames, while a
            // non-boss leaves as soon as stateFrame exceeds 0, which is its first counted frame.
            endFrame = isBoss ? 300 : 0;
            if (stateFrame > endFrame) {
                setState(defaultState);
            }
        }
        if (state == ENEMYABORSPAWNER) {

            // rndID is copied from Common.mapRndID only on the first spawner frame, guarded by
            // isInit.
            if (!isInit) {
                rndID = Common.mapRndID;
                print("rndID=" + rndID);
                isInit = true;
            }

            // This uses the same distance gate as the intro but with a 40-unit radius. Resetting
            // stateFrame means the spawn cycle restarts at frame 1 when a target comes back in
            // range.
            if (targetObj == null || Common.getDist3(pos, targetObj.pos) > 40) {
                stateFrame = 0;
                return;
            }


            // invFrame is refreshed to 60 frames ahead on every spawner frame, so it never falls
            // behind the current frame while this state lasts.
            invFrame = Common.FrameCount() + 60;
            int actionDur = isBoss ? 80 : 110;
            // Fires on frames 1, 81, 161 and so on for a boss (period 80), or 1, 111, 221 and so
            // on otherwise (period 110). The hp > 0 check stops spawning once the spawner is dead.
            if (stateFrame % actionDur == 1 && hp > 0) {
                GetComponentInChildren<MeshRenderer>().enabled = false;

                // The client whose own player is targeted takes ownership, and only the owner
                // broadcasts the spawn action.
                if (targetObj == Player.GetMyPlayer()) {
                    ownerID = Common.getMyPlayerID();
                }
                if (ownerID == Common.getMyPlayerID()) {
                    sendAction();
                }

                // Incrementing first gives each child a distinct ID of the form objectID + "c" +
                // n, starting at c1.
                spawnID++;
                pos = transform.position;
                GameObj obj = MapManager.GetInstance().spawnEnemy(objectID + "c" + spawnID, 31, pos.x, pos.z);
                if (obj) {
                    obj.pos = pos;
                    obj.angle = angle;
                    obj.transform.position = obj.pos;
                    obj.GetComponent<SphereCollider>().enabled = true;
                    // The child's lifetime is an absolute frame: 840 frames after spawn for a
                    // boss's children, 3600 otherwise. The walker branch removes the child once
                    // the frame count passes it.
                    obj.endFrame = Common.FrameCount() + (isBoss ? 840 : 3600);
                    // About half of the children start in the AIATTACK1 walker variant, which
                    // turns the opposite way on wall hits.
                    if (Common.Rnd(100, this) < 50) {
                        obj.state = obj.defaultState = (ENEMYABOR + AIATTACK1);
                    }                    
                }

                // Each spawn costs a boss 5 hp. For example, hp 23 goes to 18, 13, 8 and 3, and
                // the fifth spawn sets 0 and enters dieState. Without the else branch, hp could go
                // negative without a death transition.
                if (isBoss) {
                    if (hp > 5) {
                        hp -= 5;
                    } else {
                        hp = 0;
                        setState(dieState);
                    }
                }
            }

        }

        // This is the walker behaviour shared by the spawned children in both turn variants.
        if (state == ENEMYABOR || state == ENEMYABOR + AIATTACK1) {
            invFrame = Common.FrameCount() + 60;

            // A constant downward velocity is set every frame; only x and z are steered below.
            vel.y = -0.15f;
            float scale, maxScale;
            scale = transform.localScale.y;
            maxScale = 1.8f;
            // The size cap drops from 1.8 to 1.4 whenever any boss is registered in
            // GameUI.bossList.
            if (GameUI.bossList.Count > 0) {
                maxScale = 1.4f;
            }
            // After 60 frames the walker grows by 0.01 per frame until it reaches the cap.
            // Starting from scale 1, it reaches 1.8 in about 80 frames.
            if (stateFrame > 60) {
                if (transform.localScale.y < maxScale) {
                    scale += 0.01f;
                    transform.localScale = new Vector3(scale, scale, scale);
                }
            }
            // This clamp catches the last 0.01 overshoot. It also shrinks an already large walker
            // to 1.4 when a boss appears after it has grown.
            if (scale > maxScale) {
                scale = maxScale;
                transform.localScale = new Vector3(scale, scale, scale);
            }

            // On a side collision, ENEMYABOR turns +90 degrees and the AIATTACK1 variant turns -90
            // degrees. The two variants therefore trace loops of opposite handedness along walls.
            if ((control.collisionFlags & CollisionFlags.Sides) != 0) {
                if (state == ENEMYABOR) {
                    targetAngle = angle += Mathf.PI / 2;
                } else {
                    targetAngle = angle -= Mathf.PI / 2;
                }
            }

            // angle is in radians, with sin on x and cos on z, so an angle of 0 faces +z. The yaw
            // is converted to degrees for eulerAngles.
            transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
            vel.x = Mathf.Sin(angle) * walkSpeed;
            vel.z = Mathf.Cos(angle) * walkSpeed;
            // An endFrame of 0 means the walker never expires. Otherwise the object is removed
            // through MapManager on the first frame past the deadline.
            if (endFrame > 0) {
                if (Common.FrameCount() > endFrame) {
                    MapManager.GetInstance().removeObject(this);
                }
            }
        }
    }

    /// <summary>
    /// Mid-boss that hops around, firing bursts of type-32 children every 400 frames. The distance
    /// checks here are horizontal only, through getDist on the x and z differences.
    /// </summary>
    void doMagnemmar() {
        if (state == ENEMYMAGNEMMAR + AIINTRO) {

            if (targetObj == null || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 30) {
                return;
            }

            // A 5-frame invulnerability window is renewed on every intro frame, which covers the
            // whole 300-frame intro.
            invFrame = Common.FrameCount() + 5;
            if (stateFrame > 300) {
                setState(defaultState);
            }
        }
        if (state == ENEMYMAGNEMMAR) {
            // Every 200 frames the mid-boss re-registers its bar, and the owner rebroadcasts its
            // state.
            if (stateFrame % 200 == 1) {
                GameUI.setMidBoss(this, "MAGNEMMAR");
                if (ownerID == Common.getMyPlayerID()) {
                    sendAction();
                }
            }

            // Every 50 frames it starts a hop: upward velocity 0.1 under gravity -0.013, with 0.94
            // horizontal damping per frame so the sideways drift decays. The hop runs at three
            // times walkSpeed.
            if (stateFrame % 50 == 1) {
                vel.y = 0.1f;
                grav.y = -0.013f;
                velDamp = new Vector3(0.94f, 1f, 0.94f);

                // With 40% chance the hop aims at the target's bearing, shifted by -1.5 plus
                // Common.Rnd(3f). Otherwise it keeps its previous heading.
                if (targetObj != null && Common.Rnd(100, this) < 40) {
                    angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                    angle += -1.5f + Common.Rnd(3f, this);
                }
                vel.x = Mathf.Sin(angle) * walkSpeed * 3;
                vel.z = Mathf.Cos(angle) * walkSpeed * 3;
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
            }

            // Only the owner starts the attack, every 400 frames, after facing the target.
            // sendAction then carries the state change to the other clients.
            if (stateFrame % 400 == 0 && targetObj != null && ownerID == Common.getMyPlayerID()) {
                angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
                setState(ENEMYMAGNEMMAR + AIATTACK1);
                sendAction();
            }
        }

        // The attack plays its animation and sound on frame 1, spawns on frame 70 and returns to
        // defaultState after frame 120.
        if (state == ENEMYMAGNEMMAR + AIATTACK1) {
            if (stateFrame == 1) {
                GetComponent<Animation>().Play(skeleton + "shoot");
                Common.PlayForcedSound("enemymagnemmarshoot");
            }
            // spawnID caps the total number of children. The first attack spawns c1 and c2,
            // because the inner check sees spawnID 1. Later attacks spawn one each, up to c10,
            // after which spawnID < 10 fails.
            if (stateFrame == 70 && spawnID < 10) {
                spawnID++;
                GameObj obj = MapManager.GetInstance().spawnEnemy(objectID + "c" + spawnID, 32, pos.x, pos.z);
                obj.angle = angle;
                if (spawnID < 2) {
                    spawnID++;
                    obj = MapManager.GetInstance().spawnEnemy(objectID + "c" + spawnID, 32, pos.x, pos.z);
                    obj.angle = angle;
                }
            }
            if (stateFrame > 120) {
                setState(defaultState);
            }
        }

        // On death the linked object is activated once, because setState(S_DIE) leaves this state
        // on the same frame.
        if (state == ENEMYMAGNEMMAR + AIDEATH) {
            if (objLink != null) {
                var obj = objLink.GetComponent<GameObj>();
                obj.setState(S_ACTIVATE);
            }
            setState(S_DIE);
        }

        // The heading sweeps +0.01π per frame for 200 frames, a full 2π turn, then back the same
        // amount, so the path traces a loop one way and then the other.
        if (state == ENEMYMAGNEMMAR + AIATTACK2) {
            if (stateFrame % 400 < 200) {
                angle += 0.01f * Mathf.PI;
            } else {
                angle -= 0.01f * Mathf.PI;
            }
            vel.x = Mathf.Sin(angle) * walkSpeed;
            vel.z = Mathf.Cos(angle) * walkSpeed;
            transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
        }

    }

    /// <summary>
    /// Mid-boss that wanders and throws a type-41 weapon from its right arm. The early return gates
    /// every branch, including the death branch, on a target within 20 units horizontally.
    /// </summary>
    void doTom() {
        if (targetObj == null || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 20) {
            return;
        }
        if (state == ENEMYTOM + AIINTRO) {
            invFrame = Common.FrameCount() + 5;
            if (stateFrame > 300) {
                setState(defaultState);
            }
        }
        if (state == ENEMYTOM) {
            if (stateFrame % 200 == 1) {
                GameUI.setMidBoss(this, "TOM THE PLOTTER");
                if (ownerID == Common.getMyPlayerID()) {
                    sendAction();
                }
            }
            if (stateFrame % 50 == 1) {
                if (targetObj != null && Common.Rnd(100, this) < 20) {
                    angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                    angle += -1.5f + Common.Rnd(3f, this);
                }
                GetComponent<Animation>().Play(skeleton + "walk");
                vel.x = Mathf.Sin(angle) * walkSpeed;
                vel.z = Mathf.Cos(angle) * walkSpeed;
                vel.y = -0.2f;
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
            }
            // The attack offset inside each 180-frame cycle follows the mid-boss HP ratio. A ratio
            // of 1 gives 60 + 90 = 150, a ratio of 0.5 gives 105 and a ratio of 0 gives 60, so the
            // attack fires once per cycle at that offset, and only on the owner.
            float hpPct = GameUI.getMidBossHP() / GameUI.getMidBossMaxHP();
            int attackFr = 60 + Mathf.RoundToInt(hpPct * 90);
            if (targetObj && stateFrame % 180 == attackFr && ownerID == Common.getMyPlayerID()) {
                angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                angle += -1.5f + Common.Rnd(3f, this);
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
                setState(ENEMYTOM + AIATTACK1);
                sendAction();
            }
        }
        // The weapon spawns at the right-arm bone's world position on frame 10, and the attack
        // state ends after frame 30.
        if (state == ENEMYTOM + AIATTACK1) {
            if (stateFrame == 1) {
                GetComponent<Animation>().Play(skeleton + "shoot");
            }
            if (stateFrame == 10) {
                Transform bodyTr = transform.Find("body/shoulderR/armR");
                GameObj obj = MapManager.GetInstance().spawnWeapon(this, bodyTr.position, 41);
            }
            if (stateFrame > 30) {
                setState(defaultState);
            }
        }

        // The linked object is activated and marked with a green arrow only when the mid-boss HP
        // bar has reached zero. The enemy dies either way.
        if (state == ENEMYTOM + AIDEATH) {
            if (objLink != null && GameUI.getMidBossHP() <= 0) {  
                var obj = objLink.GetComponent<GameObj>();
                spawnArrowGreen(objLink);
                obj.setState(S_ACTIVATE);
            }
            setState(S_DIE);
        }
    }

    /// <summary>
    /// Only the death branch does anything here, and only while a target is within 20 units. The
    /// crate then drops a random item with 80% chance and dies.
    /// </summary>
    void doBreakableCrate() {
        if (targetObj == null || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 20) {
            return;
        }
        if (state == BREAKABLECRATE + AIDEATH) {
            if (Common.Rnd(100) < 80) {
                MapManager.GetInstance().spawnRndItem(pos, this);
            }
            setState(S_DIE);
        }
    }

    /// <summary>
    /// Multi-state boss. The base state wanders and carries nearby players, AIATTACK1 orbits the
    /// parent and shoots, AIATTACK2 strafes near the parent and heals, AIATTACK3 circles the target
    /// and fires, and AIATTACK4 retreats to the nearest anchor point before going back to
    /// AIATTACK2.
    /// </summary>
    void doCyclonius() {

        // With no target within 35 units, stateFrame is held at 0, which restarts every modulo
        // schedule below once a player returns.
        if (targetObj == null || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 35) {
            stateFrame = 0;
            return;
        }
        if (state == ENEMYCYCLONIUS + AIINTRO) {
            invFrame = Common.FrameCount() + 2;
            if (stateFrame > 180) {
                setState(defaultState);
            }
        }

        // Every 100 frames the enemy may take ownership and rebroadcast, as in the spawner branch
        // above.
        if (state == ENEMYCYCLONIUS) {
            if (stateFrame % 100 == 1) {
                if (targetObj == Player.GetMyPlayer()) {
                    ownerID = Common.getMyPlayerID();
                }
                if (ownerID == Common.getMyPlayerID()) {
                    sendAction();
                }
            }
            // pos.y snaps back to the spawn height. The target point is then nudged by -8 plus
            // Common.Rnd(16). Any axis that strays more than 13 units from spawnPos is reset on
            // that side to 4 plus Common.Rnd(8) from spawnPos.
            if (stateFrame % 100 == 1) {
                pos.y = spawnPos.y;

                targetPos.x += -8 + Common.Rnd(16, this);
                targetPos.z += -8 + Common.Rnd(16, this);
                if (targetPos.x < spawnPos.x - 13) {
                    targetPos.x = spawnPos.x - 4 + Common.Rnd(8, this);
                }
                if (targetPos.x > spawnPos.x + 13) {
                    targetPos.x = spawnPos.x + 4 + Common.Rnd(8, this);
                }
                if (targetPos.z < spawnPos.z - 13) {
                    targetPos.z = spawnPos.z - 4 + Common.Rnd(8, this);
                }
                if (targetPos.z > spawnPos.z + 13) {
                    targetPos.z = spawnPos.z + 4 + Common.Rnd(8, this);
                }
                // With 30% chance the wander point is replaced by one near the target, and the
                // speed is re-rolled each cycle.
                if (Common.Rnd(100, this) < 30) {
                    targetPos.x = targetObj.pos.x - 5 + Common.Rnd(10, this);
                    targetPos.z = targetObj.pos.z - 5 + Common.Rnd(10, this);
                }
                walkSpeed = 0.02f + Common.Rnd(0.02f, this);
            }
            // Each axis moves at walkSpeed only while the gap exceeds walkSpeed. For example,
            // pos.x 0 and target 0.03 at speed 0.03 gives no x motion, which keeps the enemy from
            // oscillating around the point.
            vel.x = vel.z = 0;
            if (pos.x < targetPos.x - walkSpeed) {
                vel.x = walkSpeed;
            }
            if (pos.x > targetPos.x + walkSpeed) {
                vel.x = -walkSpeed;
            }
            if (pos.z < targetPos.z - walkSpeed) {
                vel.z = walkSpeed;
            }
            if (pos.z > targetPos.z + walkSpeed) {
                vel.z = -walkSpeed;
            }

            // Players within 6 units whose y is below pos.y + 1 are moved by the same velocity as
            // the enemy. In multiplayer, each Photon player is looked up in objectMap under "p" +
            // ID.
            if (GameUI.isMulti) {
                for (int i = 0; i < PhotonMenu.getInstance().playerList.Count; i++) {
                    PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
                    string pid = "p" + pp.ID;
                    if (MapManager.GetInstance().objectMap.ContainsKey(pid)) {
                        var pl = (GameObj)MapManager.GetInstance().objectMap[pid];
                        if (Common.getDist3(pl.pos, pos) < 6 && pl.pos.y < pos.y + 1) {
                            pl.control.Move(vel);
                        }
                    }
                }
            } else {
                GameObj mp = Player.GetMyPlayer();
                if (Common.getDist3(mp.pos, pos) < 6 && mp.pos.y < pos.y + 1) {
                    mp.control.Move(vel);
                }
            }

        }
        // The enemy orbits its parent at radius 7 and height 1.6, at one radian per 80 frames
        // since spawn, so a full lap takes about 503 frames. The orbit is derived from absolute
        // frames, so it does not reset with stateFrame.
        if (state == ENEMYCYCLONIUS + AIATTACK1) {
            angle = startAngle + (Common.FrameCount() - spawnFrame) / 80f;
            pos = transform.parent.position + Vector3.right * Mathf.Sin(angle) * 7;
            pos += Vector3.forward * Mathf.Cos(angle) * 7f;
            pos += Vector3.up * 1.6f;
            transform.position = pos;
            transform.eulerAngles = new Vector3(-90, angle * 180f / Mathf.PI, 0);

            // In each 1080-frame cycle, shots are possible on frames 181, 211 and so on up to 451,
            // ten chances in all. Each needs an 80% roll and the target within 10 units.
            int atFr = 1080;
            if (stateFrame % atFr > 180 && stateFrame % atFr < 480 && 
                stateFrame % 30 == 1 && Common.Rnd(100, this) < 80 && Common.getDist3(targetObj.pos, pos) < 10) {
                GameObj obj = MapManager.GetInstance().spawnWeapon(this, pos, 2);
                // The projectile's angle is snapped to a multiple of π/4. For example, 0.9 / 0.785
                // ≈ 1.15, which rounds to 1 and gives 0.785.
                float ang = (Mathf.PI * 0.25f);
                obj.angle = Mathf.RoundToInt(obj.angle / ang) * ang;
                obj.walkSpeed = 0.12f;
                obj.transform.eulerAngles = new Vector3(0, obj.angle * 180f / Mathf.PI, 0);
                obj.transform.localScale = new Vector3(1.5f, 2.0f, 1);
            }

            // After frame 660 of the cycle, every 150 frames, a type-52 weapon may spawn with a
            // 30% roll while the target is within 30 units.
            if (stateFrame % atFr > 660 &&
                stateFrame % 150 == 1 && Common.Rnd(100, this) < 30 && Common.getDist3(targetObj.pos, pos) < 30) {

                    GameObj obj = MapManager.GetInstance().spawnWeapon(this, pos, 52);
                    
            }
        }
        // GameUI.setBoss is re-asserted every 60 frames. The enemy heals 8 hp every 600 frames,
        // capped at maxHP.
        if (state == ENEMYCYCLONIUS + AIATTACK2) {
            if (stateFrame % 60 == 1) {
                GameUI.setBoss(this, "ALPHA MAGNUS");
            }
            if (stateFrame % 600 == 1) {
                hp += 8;
                if (hp > maxHP) {
                    hp = maxHP;
                }
            }
            // Here targetPos is an offset from the parent rather than a world point: z is 0 and x
            // is -3 plus Common.Rnd(6f), re-rolled every 300 frames.
            if (stateFrame % 300 == 1) {
                targetPos.z = 0;
                targetPos.x = -3f + Common.Rnd(6f, this);
            }
            vel = Vector3.zero;
            // The same dead-band steering is used, compared against the parent position plus that
            // offset.
            if (pos.x + walkSpeed < transform.parent.position.x + targetPos.x) {
                vel.x = walkSpeed;
            }
            if (pos.x - walkSpeed > transform.parent.position.x + targetPos.x) {
                vel.x = -walkSpeed;
            }
            if (pos.z + walkSpeed < transform.parent.position.z + targetPos.z) {
                vel.z = walkSpeed;
            }
            if (pos.z - walkSpeed > transform.parent.position.z + targetPos.z) {
                vel.z = -walkSpeed;
            }
            angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
            transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);

            // AIATTACK3 is entered either on a 20% roll at frame 400 of each 500-frame cycle, or
            // at frame 100 of each 200-frame cycle when the target is within 7 units of the
            // parent.
            if (stateFrame % 500 == 400 && Common.Rnd(100) < 20) {
                setState(ENEMYCYCLONIUS + AIATTACK3);
            }
            if (stateFrame % 200 == 100 && Common.getDist3(transform.parent.position, targetObj.pos) < 7) {
                setState(ENEMYCYCLONIUS + AIATTACK3);
            }

        }
        if (state == ENEMYCYCLONIUS + AIATTACK3) {
            // The prevState check sets phaseFrame only when entering from another state, not on a
            // repeat setState of the same state.
            if (stateFrame == 1 && prevState != state) {
                phaseFrame = Common.FrameCount() + 1200;
            }

            if (stateFrame % 180 == 1) {
                if (targetObj == Player.GetMyPlayer()) {
                    ownerID = Common.getMyPlayerID();
                }
                if (ownerID == Common.getMyPlayerID()) {
                    sendAction();
                }
            }
            // Every 30 frames the enemy picks a point 5 to 7 units from the target, on its own
            // side, with a random angular spread of -2 plus Common.Rnd(4f) radians.
            if (stateFrame % 30 == 1) {
                float angleP = Mathf.Atan2(pos.x - targetObj.pos.x, pos.z - targetObj.pos.z);
                angleP += -2f + Common.Rnd(4f, this);

                targetPos = targetObj.pos;
                var dist = 5 + Common.Rnd(2f);
                targetPos.x += Mathf.Sin(angleP) * dist;
                targetPos.z += Mathf.Cos(angleP) * dist;
            }
            var ws = walkSpeed;
            vel = Vector3.down * 0.4f;
            // Speed doubles during the last 30 frames of every 120, and the fixed downward
            // velocity of -0.4 applies throughout.
            if (stateFrame % 120 >= 90) {
                ws = walkSpeed * 2;
            }
            if (pos.x < targetPos.x - ws) {
                vel.x = ws;
            }
            if (pos.x > targetPos.x + ws) {
                vel.x = -ws;
            }
            if (pos.z < targetPos.z - ws) {
                vel.z = ws;
            }
            if (pos.z > targetPos.z + ws) {
                vel.z = -ws;
            }
            angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
            transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);

            // Two shot chances come in each 150-frame cycle, at offsets 40 and 50, each with a 70%
            // roll for a type-53 weapon at speed 0.1.
            if (stateFrame % 150 == 40 || stateFrame % 150 == 50) {
                if (Common.Rnd(100, this) < 70) {
                    transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
                    GameObj obj = MapManager.GetInstance().spawnWeapon(this, pos, 53);
                    obj.walkSpeed = 0.1f;
                }
            }

            // After 600 frames the enemy leaves for AIATTACK4.
            if (stateFrame > 10 * 60) {
                setState(ENEMYCYCLONIUS + AIATTACK4);
            }

        }
        // The enemy retreats toward whichever of three anchors around the parent is nearest: 8
        // units back, or 8 units left or right and 1 unit forward.
        if (state == ENEMYCYCLONIUS + AIATTACK4) {

            // The nearest anchor is re-picked every third frame. Getting within 1 unit of it hands
            // control back to AIATTACK2.
            if (stateFrame % 3 == 1) {
                targetPos = transform.parent.position + Vector3.back * 8;
                float d0 = Common.getDist3(pos, targetPos);
                Vector3 pos1 = transform.parent.position + Vector3.left * 8 + Vector3.forward * 1;
                Vector3 pos2 = transform.parent.position + Vector3.right * 8 + Vector3.forward * 1;
                float d1 = Common.getDist3(pos, pos1);
                float d2 = Common.getDist3(pos, pos2);

                if (d1 < d0) {
                    d0 = d1;
                    targetPos = pos1;
                }
                if (d2 < d0) {
                    d0 = d2;
                    targetPos = pos2;
                }
                if (d0 < 1) {
                    setState(ENEMYCYCLONIUS + AIATTACK2);
                }
            }

            // Steering runs at 1.5 times walkSpeed with the same dead-band rule as the other
            // states.
            var ws = walkSpeed * 1.5f;
            if (pos.x < targetPos.x - ws) {
                vel.x = ws;
            }
            if (pos.x > targetPos.x + ws) {
                vel.x = -ws;
            }
            if (pos.z < targetPos.z - ws) {
                vel.z = ws;
            }
            if (pos.z > targetPos.z + ws) {
                vel.z = -ws;
            }
        }
    }


    /// <summary>
    /// Boss with two alternating 1800-frame phases. Phase one throws fans of type-41 weapons, and
    /// phase two blasts players away. A branch at the end runs ENEMYSHMEENUSSMALL, which sits
    /// outside the phase chain but behind the same target gate.
    /// </summary>
    void doProphet() {

        if (targetObj == null || Common.getDist(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z) > 35) {
            stateFrame = 0;
            return;
        }
        // Frame 1 initialises the enemy, records the spawn point used as the leash centre and
        // starts the boss bar and sound. The enemy is invulnerable for the 480-frame intro.
        if (state == ENEMYPROPHET + AIINTRO) {
            if (stateFrame == 1) {
                initEnemy();
                spawnPos = transform.position;
                GameUI.setBoss(this, "THE PROPHET");
                Common.PlayForcedSound("enemyprophetintro");
            }
            invFrame = Common.FrameCount() + 2;
            if (stateFrame > 480) {
                setState(defaultState);
            }
        }
        // defaultState is set to this phase so that attack states return here.
        if (state == ENEMYPROPHET) {
            defaultState = ENEMYPROPHET;
            // The phase deadline is set on first use (phaseFrame 0) or when re-entering from phase
            // two, which prevDefaultState detects.
            if (phaseFrame == 0 || (stateFrame == 1 && prevDefaultState != state)) {
                print("phase1");
                phaseFrame = Common.FrameCount() + 1800;
            }
            if (stateFrame % 200 == 1) {
                if (ownerID == Common.getMyPlayerID()) {
                    sendAction();
                }
            }

            if (stateFrame % 50 == 1) {
                if (targetObj != null && Common.Rnd(100, this) < 20) {
                    angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                    angle += -1.5f + Common.Rnd(3f, this);
                }
                GetComponent<Animation>().Play(skeleton + "walk");
                vel.x = Mathf.Sin(angle) * walkSpeed;
                vel.z = Mathf.Cos(angle) * walkSpeed;
                vel.y = -0.2f;
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
            }

            // The leash keeps the boss within 6 units of spawnPos. For example, a boss 8 units
            // east is put back 6 units east along the same bearing, with x and z changed and y
            // left as it is.
            var dist = Common.getDist3(spawnPos, pos);
            if (dist > 6) {
                float angleP = Mathf.Atan2(pos.x - spawnPos.x, pos.z - spawnPos.z);
                pos.x = spawnPos.x + Mathf.Sin(angleP) * 6;
                pos.z = spawnPos.z + Mathf.Cos(angleP) * 6;
                transform.position = pos;
            }

            // The hurt animation starts on the frame the hit is recorded. The walk animation
            // returns on frames where (frame - hurtFrame) % 10 == 9, first 9 frames after the hit.
            if (hurtFrame == Common.FrameCount()) {
                GetComponent<Animation>().CrossFade(hurtAnim);
            }
            if ((Common.FrameCount() - hurtFrame) % 10 == 9) {
                GetComponent<Animation>().CrossFade(walkAnim);
            }

            // The attack delay follows the boss HP ratio: 180 + 100 at a ratio of 1 gives 280, a
            // ratio of 0.5 gives 230 and a ratio of 0 gives 180. Once stateFrame passes it, the
            // boss faces the target and enters the AIATTACK4 fan.
            float hpPct = GameUI.getBossHP() / GameUI.getBossMaxHP();
            int attackFr = 180 + Mathf.RoundToInt(hpPct * 100);
            if (targetObj && stateFrame > attackFr) {

                angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
                setState(ENEMYPROPHET + AIATTACK4);
                sendAction();
            }

            if (Common.FrameCount() > phaseFrame) {
                setState(ENEMYPROPHET + AIATTACK1);
                sendAction();
            }
        } else if (state == ENEMYPROPHET + AIATTACK1) {
            // This is phase two. Making it the defaultState sends the blast attack back here
            // instead of to phase one.
            defaultState = ENEMYPROPHET + AIATTACK1;
            if (stateFrame == 1 && prevDefaultState != state) {
                phaseFrame = Common.FrameCount() + 1800;
                print("phase2");
            }

            if (stateFrame % 50 == 1) {
                if (targetObj != null && Common.Rnd(100, this) < 20) {
                    angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                    angle += -1.5f + Common.Rnd(3f, this);
                }
                GetComponent<Animation>().Play(skeleton + "walk");
                vel.x = Mathf.Sin(angle) * walkSpeed;
                vel.z = Mathf.Cos(angle) * walkSpeed;
                vel.y = -0.2f;
                // During the first 300 frames after spawn, phase-two movement is zeroed.
                if (Common.FrameCount() < spawnFrame + 300) {
                    vel = Vector3.zero;
                }
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
            }

            if (hurtFrame == Common.FrameCount()) {
                GetComponent<Animation>().Play(hurtAnim);
            }
            if ((Common.FrameCount() - hurtFrame) % 10 == 9) {
                GetComponent<Animation>().Play(walkAnim);
            }

            // After 100 frames the boss faces the target's bearing with a random spread and starts
            // the AIATTACK5 blast.
            if (targetObj && stateFrame > 100) {

                angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                angle += -1.5f + Common.Rnd(3f, this);
                transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
                setState(ENEMYPROPHET + AIATTACK5);
                sendAction();
            }

            if (Common.FrameCount() > phaseFrame) {
                setState(ENEMYPROPHET);
                sendAction();
            }

        } else if (state == ENEMYPROPHET + AIATTACK4) {
            // The fan attack plays its animation on frame 1 and returns to defaultState after
            // frame 30.
            if (stateFrame == 1) {
                GetComponent<Animation>().Play(skeleton + "shoot");
            }
            // Three throws on frames 14, 18 and 22 get angles of angle - 0.6, angle and angle +
            // 0.6, each with a random speed of 0.3 plus Common.Rnd(0.6f).
            if (stateFrame == 14 || stateFrame == 18 || stateFrame == 22) {
                Transform bodyTr = transform.Find("body/shoulderR/armR");
                GameObj obj = MapManager.GetInstance().spawnWeapon(this, bodyTr.position, 41);
                obj.angle = angle - 0.6f;
                if (stateFrame >= 18) {
                    obj.angle += 0.6f;
                }
                if (stateFrame >= 22) {
                    obj.angle += 0.6f;
                }
                obj.walkSpeed = 0.3f + Common.Rnd(0.6f, this);
            }
            if (stateFrame > 30) {
                setState(defaultState);
            }
        } else if (state == ENEMYPROPHET + AIATTACK5) {
            // The blast plays its animation and sound on frame 1.
            if (stateFrame == 1) {
                GetComponent<Animation>().Play(skeleton + "blast");
                Common.PlayForcedSound("enemyprophetforce");
            }
            // The effect is placed 20 units behind the boss's facing and 2 units up, then parented
            // to the room root.
            if (stateFrame == 40) {
                Vector3 effectPos = pos + Vector3.up * 2;
                effectPos.x -= Mathf.Sin(angle) * 20;
                effectPos.z -= Mathf.Cos(angle) * 20;
                GameObject effect = (GameObject)Instantiate(MapManager.GetInstance().fxList[5], effectPos, Quaternion.identity);
                effect.transform.SetParent(MapManager.rootRoom.transform);
                effect.transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
            }
            // On frames 101 to 479, every living player is pushed along the boss's facing at 4.85
            // times that player's own walkSpeed, each frame.
            if (stateFrame > 100 && stateFrame < 480) {
                if (GameUI.isMulti) {
                    for (int i = 0; i < PhotonMenu.getInstance().playerList.Count; i++) {
                        PhotonPlayer pp = (PhotonPlayer)PhotonMenu.getInstance().playerList[i];
                        string pid = "p" + pp.ID;
                        if (MapManager.GetInstance().objectMap.ContainsKey(pid)) {
                            GameObj pl = (GameObj)MapManager.GetInstance().objectMap[pid];
                            Vector3 forcevel = new Vector3(Mathf.Sin(angle) * pl.walkSpeed * 4.85f, 0, Mathf.Cos(angle) * pl.walkSpeed * 4.85f);
                            if (pl.hp > 0) {
                                pl.control.Move(forcevel);
                            }
                        }
                    }
                } else {
                    GameObj pl = Player.GetMyPlayer();
                    Vector3 forcevel = new Vector3(Mathf.Sin(angle) * pl.walkSpeed * 4.85f, 0, Mathf.Cos(angle) * pl.walkSpeed * 4.85f);
                    if (pl.hp > 0) {
                        pl.control.Move(forcevel);
                    }
                }
            }
            if (stateFrame > 480) {
                setState(defaultState);
            }
        }

        // This enemy is invulnerable while no boss is registered. It orbits spawnPos at one radian
        // per 180 frames, turning the opposite way when startAngle is near 0.
        if (state == ENEMYSHMEENUSSMALL) {
            if (GameUI.bossList.Count <= 0) {
                invFrame = Common.FrameCount() + 10;
            }

            if (Mathf.Abs(startAngle) < 0.1f) {
                angle = startAngle - (Common.FrameCount() - spawnFrame) / 180f;
            } else {
                angle = startAngle + (Common.FrameCount() - spawnFrame) / 180f;
            }
            // The orbit radius is 14 until frame 1500, then shrinks 0.01 per frame to 11, reached
            // at frame 1800. After frame 3000 it shrinks again to 8, reached at frame 3300.
            float rad = 14;
            if (stateFrame > 1500) {
                rad = 14 - (stateFrame - 1500) * 0.01f;
                if (rad < 11) {
                    rad = 11;
                }
            }
            if (stateFrame > 3000) {
                rad = 11 - (stateFrame - 3000) * 0.01f;
                if (rad < 8) {
                    rad = 8;
                }
            }
            // Position is recomputed from absolute frames every frame, so the aiming below changes
            // only the shot direction, not the orbit.
            pos = spawnPos + Vector3.right * Mathf.Sin(angle) * rad;
            pos += Vector3.forward * Mathf.Cos(angle) * rad;

            transform.position = pos;
            // Adding 180 degrees to the outward bearing turns the enemy to face spawnPos.
            transform.eulerAngles = new Vector3(0, 180 + angle * 180f / Mathf.PI, 0);

            //attack state
            if (stateFrame % 500 == 30) {
                // Every 500 frames, at offset 30, it plays the shoot animation and re-picks
                // targetObj through getClosestEnemy.
                GetComponent<Animation>().Play("enemyshmeenusshoot");
                targetObj = MapManager.GetInstance().getClosestEnemy(this);
            }
            // A shot comes at offset 40 of each 150-frame cycle, with a 40% chance of another at
            // 50. Each aims at the target with -0.6 plus Common.Rnd(1.2f) radians of spread.
            if (targetObj != null) {
                if (stateFrame % 150 == 40 || (stateFrame % 150 == 50 && Common.Rnd(100) < 40)) {
                    angle = Mathf.Atan2(targetObj.pos.x - pos.x, targetObj.pos.z - pos.z);
                    angle += -0.6f + Common.Rnd(1.2f, this);
                    transform.eulerAngles = new Vector3(0, angle * 180f / Mathf.PI, 0);
                    GameObj obj = MapManager.GetInstance().spawnWeapon(this, pos, 53);
                    obj.walkSpeed = 0.12f;
                }
            }
        }
    }
}
