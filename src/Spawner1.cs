using UnityEngine;

/// <summary>
/// The enemy spawner: while the local player is near, it calls up enemies of the current stage
/// as its children, a few at a time. It is hurt and dies by GameObj's rules.
/// </summary>
public class Spawner1 : GameObj {

	int spawnCount;

	// Use this for initialization
	void Start () {
		base.Start();
		hurtState = S_SPAWNERHURT;
		dieState = S_SPAWNERDIE;
		defaultState = S_SPAWNER1;
		setState(defaultState);
	}

	void FixedUpdate () {
		if(!MapManager.isReady) return;
		stateFrame++;
		if(state == S_SPAWNER1){
			Player player = Player.GetMyPlayer();
			// Calls every four seconds while the player is within 15 units, up to three live
			// enemies at once.
			if(player != null && player.hp > 0 && stateFrame % 240 == 0
			   && Common.getDist(player.pos.x - transform.position.x, player.pos.z - transform.position.z) < 15
			   && GetComponentsInChildren<Enemy>().Length < 3){
				setState(S_SPAWNER1SPAWN);
			}
		}else if(state == S_SPAWNER1SPAWN){
			if(stateFrame == 30){
				spawnCount++;
				GameObj obj = MapManager.GetInstance().spawnEnemyRand(objectID + "_" + spawnCount, transform.position.x + 2, transform.position.z);
				if(obj != null) obj.transform.SetParent(transform);
				setState(defaultState);
			}
		}else if(state == S_SPAWNERHURT){
			if(stateFrame == 1) GetComponent<Animation>().Play("spawner1hurt");
			if(stateFrame == 20) setState(defaultState);
		}else if(state == S_SPAWNERDIE){
			if(stateFrame == 1) GetComponent<Animation>().Play("spawner1die");
			if(stateFrame == 60) MapManager.GetInstance().removeObject(this);
		}
	}
}
