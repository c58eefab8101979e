using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Carries avatar movement packets between players: the local player's packet goes to the players of
/// its interest group, and a received packet goes to the sender's sync script.
/// </summary>
public class SyncRPCHelper : MonoBehaviour
{
    public static SyncRPCHelper instance;

    public Dictionary<string, GARRANEXPlayerSyncScript> playerSyncScriptDict = new Dictionary<string, GARRANEXPlayerSyncScript>();
    public GARRANEXPlayerSyncScript localPlayerSyncScriptRef;

    PhotonView photonView;

    void Awake()
    {
        instance = this;
        photonView = GetComponent<PhotonView>();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SendMyDataIG(short[] data, byte group)
    {
        // an RPC travels in the interest group of its view
        photonView.Group = group;
        photonView.RPC("ReceiveDataIG", RpcTarget.Others, data);
    }

    [PunRPC]
    void ReceiveDataIG(short[] data, PhotonMessageInfo info)
    {
        if (playerSyncScriptDict.TryGetValue(info.Sender.ActorNumber.ToString(), out GARRANEXPlayerSyncScript syncScript) && syncScript != null)
        {
            syncScript.ProcessCurrentData(data);
        }
    }
}
