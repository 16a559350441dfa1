using UnityEngine;

/// <summary>
/// An item lying in the dungeon: a coin, a key, a checkpoint flag or a power-up, told by its
/// prefab name. It falls to the ground and is collected when the local player touches it. A
/// free-gift coin (isFreeCoinUI) only flies across the screen and is never collected.
/// </summary>
public class Pickup : GameObj {

	public bool isFreeCoinUI;

	// (Re)initialises a pooled pickup; callers clear isInit before moving it to a new spot.
	new public void Start () {
		if(isInit) return;
		isInit = true;
		base.Start();
		setState(S_COIN);
	}

	void FixedUpdate () {
		transform.Rotate(spin);
		if(isFreeCoinUI){
			transform.position += vel;
			return;
		}
		if(state != S_COIN) return;
		vel.y -= 0.01f;
		pos += vel;
		float ground = Common.getGroundHeight(pos);
		if(pos.y < ground){
			pos.y = ground;
			vel = Vector3.zero;
			spin = Vector3.zero;
		}
		transform.position = pos;
	}

	void OnTriggerEnter(Collider col){
		Player player = col.gameObject.GetComponentInParent<Player>();
		if(isFreeCoinUI || state != S_COIN || player == null || player != Player.GetMyPlayer()) return;

		if(name.StartsWith("pickupcoin")){
			GameUI.totalCoins++;
			stageClear.coins++;
			setState(S_COINEATEN);
			gameObject.SetActive(false);
			return;
		}
		if(name.StartsWith("flag")){
			MapManager.checkPointPos = transform.position;
			return;
		}
		if(name.StartsWith("pickupkey")){
			GameUI.keyCount++;
			Common.GetInstance().sendGotKey(objectID, GameUI.keyCount);
		}else if(name.StartsWith("pickupweapon")){
			GameUI.myWeaponLV++;
		}else if(name.StartsWith("pickuphoming")){
			GameUI.myHomingID = 1;
		}else if(name.StartsWith("pickuppet") || name.StartsWith("pickupshield")){
			if(GameUI.myPetID1 == 0) GameUI.myPetID1 = 1;
			else GameUI.myPetID2 = 1;
		}else{
			return;
		}
		if(!name.StartsWith("pickupkey")){
			player.updatePlayer(GameUI.myWeaponType, GameUI.myWeaponLV, GameUI.myPetID1, GameUI.myPetID2, GameUI.myHomingID);
			Common.GetInstance().sendUpdatePlayer();
		}
		setState(S_COINEATEN);
		Destroy(gameObject);
	}
}
