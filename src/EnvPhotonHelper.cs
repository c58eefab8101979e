/*
 * Reacts to Photon room and connection events: it shows toasts when a player joins or an error
 * arrives, and disconnects on quit. It also runs one-shot callbacks after a requested disconnect
 * or room leave. Each callback is stored in a field, invoked when the matching Photon callback
 * fires, then cleared so it runs once.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Chat;
using Photon.Realtime;

public class EnvPhotonHelper : MonoBehaviourPunCallbacks
{
    // Start is called before the first frame update

    bool manualDisconnect;
    bool manualLeaving;
    public System.Action OnManualPhotonDisconnected;
    public System.Action OnManualRoomLeaveCallback;
    void Start()
    {

    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        ToastManager.instance.showToast(newPlayer.NickName + " just entered.");
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {

    }



    public void OnApplicationQuit()
    {
        PhotonNetwork.Disconnect();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Only a client-side disconnect that followed DisconnectPhoton fires the callback;
        // disconnects with other causes are ignored.
        if (cause == DisconnectCause.DisconnectByClientLogic && manualDisconnect)
        {
            OnManualPhotonDisconnected?.Invoke();
            OnManualPhotonDisconnected = null;
        }
    }

    #region massive hack

    public void DisconnectPhoton(System.Action callback)
    {
        manualDisconnect = true;
        PhotonNetwork.Disconnect();
        OnManualPhotonDisconnected = callback;

    }





    void LeavePhotonRoom(System.Action callback)
    {
        manualLeaving = true;
        PhotonNetwork.LeaveRoom();
        OnManualRoomLeaveCallback = callback;
    }

    public override void OnConnectedToMaster()
    {
        // After LeavePhotonRoom, reaching the master server again marks the leave as complete.
        if (manualLeaving)
        {
            OnManualRoomLeaveCallback?.Invoke();
            OnManualRoomLeaveCallback = null;
        }
    }
    #endregion


    public override void OnErrorInfo(ErrorInfo errorInfo)
    {
        ToastManager.instance.showToast("Multiplayer error: " + errorInfo.Info);
    }
}
