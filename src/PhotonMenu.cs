using UnityEngine;
using System.Collections;

/// <summary>
/// The multiplayer lobby: connects to Photon, joins or creates the room of the chosen map and
/// keeps the players of that room. playerList stays empty until a room is joined.
/// </summary>
public class PhotonMenu : MonoBehaviour {

	private static PhotonMenu instance;

	public ArrayList playerList = new ArrayList();
	public bool connectFailed;
	string mapName = "map1";

	void Awake () {
		instance = this;
	}

	public static PhotonMenu getInstance(){
		return instance;
	}

	public void setMapName(string name){
		mapName = name;
	}

	public void StartLobby(){
		if(!PhotonNetwork.connected){
			connectFailed = !PhotonNetwork.ConnectUsingSettings("1.0");
		}else{
			PhotonNetwork.JoinOrCreateRoom(mapName);
		}
	}

	void OnConnectedToMaster(){
		if(GameUI.state == GameUI.ST_LOBBY){
			PhotonNetwork.JoinOrCreateRoom(mapName);
		}
	}

	void OnJoinedRoom(){
		playerList = new ArrayList(PhotonNetwork.playerList);
		GameUI.setState(GameUI.ST_CHOOSESTAGE);
	}

	// The local player's seat: its index in the room, 0 when alone.
	public int mySeatID(){
		int seat = playerList.IndexOf(PhotonNetwork.player);
		return seat < 0 ? 0 : seat;
	}

	public void Disconnect(){
		PhotonNetwork.Disconnect();
		playerList.Clear();
	}

	public void OnGUI(){
		if(GameUI.state != GameUI.ST_LOBBY) return;
		for(int i = 0; i < playerList.Count; i++){
			GUI.Label(GameUI.ResizeGUI(400, 420 + i * 40, 400, 40), ((PhotonPlayer)playerList[i]).name, GameUI.mediumStyle);
		}
	}
}
