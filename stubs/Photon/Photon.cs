// Stand-in for Photon PUN (a game server that cannot be had here): offline, one local player.
// Connecting succeeds at once; joining or creating a room puts the local player alone in it and
// sends OnJoinedRoom to the scene's MonoBehaviours; an RPC to targets that include the local
// player calls the [RPC] method of that name on the view's GameObject at once.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class RPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class PhotonPlayer
{
    public int ID;
    public string name = "";
    public bool isLocal;
    public bool isMasterClient { get { return isLocal && PhotonNetwork.inRoom; } }
    public PhotonPlayer(bool isLocal, int id, string name) { this.isLocal = isLocal; ID = id; this.name = name; }
}

public static class PhotonNetwork
{
    static readonly PhotonPlayer local = new PhotonPlayer(true, 1, "");
    public static bool connected { get; private set; }
    public static bool inRoom { get; private set; }

    public static PhotonPlayer player { get { return local; } }
    public static string playerName { get { return local.name; } set { local.name = value ?? ""; } }
    public static PhotonPlayer[] playerList { get { return inRoom ? new[] { local } : new PhotonPlayer[0]; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        Engine.SendToAll("OnConnectedToMaster");
        return true;
    }

    public static void Disconnect()
    {
        bool was = connected;
        connected = false;
        inRoom = false;
        if (was) Engine.SendToAll("OnDisconnectedFromPhoton");
    }

    public static bool JoinOrCreateRoom(string name)
    {
        if (!connected) return false;
        inRoom = true;
        Engine.SendToAll("OnJoinedRoom");
        return true;
    }

    internal static void Reset() { connected = inRoom = false; local.name = ""; }
}

public class PhotonView : MonoBehaviour
{
    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        bool toLocal = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered
            && (target != PhotonTargets.MasterClient || PhotonNetwork.player.isMasterClient || !PhotonNetwork.inRoom);
        if (!toLocal) return;
        foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            Engine.SendRPC(b, methodName, parameters);
    }
}

namespace ExitGames.Client.GUI
{
    public enum GizmoType { WireSphere, Sphere, WireCube, Cube }
}
