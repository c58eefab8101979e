/*
 * Persistent singleton that shows whether the local player is the Photon master client and lets
 * them claim that role. Joining a room shows the button and checks status, every master switch
 * triggers a recheck, and leaving hides everything.
 */
using Photon.Pun;
using UnityEngine;
using Photon.Realtime;

public class GARRANEXMasterEnforcer : MonoBehaviourPunCallbacks
{
    public static GARRANEXMasterEnforcer instance;
    public GameObject isMasterIndicator;
    public GameObject notMasterIndicator;
    public GameObject dormantIndicator;
    public GameObject becomeMasterButton;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // A duplicate destroys itself, so only the first instance lives on across scene loads.
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Everything starts hidden because the status is only known after OnJoinedRoom.
        isMasterIndicator.SetActive(false);
        notMasterIndicator.SetActive(false);
        becomeMasterButton.SetActive(false);
    }

    void CheckMasterStatus()
    {
        // Compares the current master with the local player and shows exactly one of the two
        // indicators.
        if (PhotonNetwork.MasterClient == PhotonNetwork.LocalPlayer)
        {
            notMasterIndicator.SetActive(false);
            isMasterIndicator.SetActive(true);
        }
        else
        {
            notMasterIndicator.SetActive(true);
            isMasterIndicator.SetActive(false);
        }
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        CheckMasterStatus();
    }

    public void BecomeMaster()
    {
        if (PhotonNetwork.MasterClient == PhotonNetwork.LocalPlayer)
        {
            ToastManager.instance.showToast("You're already the master!");
        }
        else
        {
            // This only requests the switch; the indicators change when OnMasterClientSwitched
            // arrives.
            PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
        }
    }

    public override void OnJoinedRoom()
    {
        becomeMasterButton.SetActive(true);
        CheckMasterStatus();
    }

    public override void OnLeftRoom()
    {
        becomeMasterButton.SetActive(false); notMasterIndicator.SetActive(false);
        isMasterIndicator.SetActive(false);
    }
}
