/*
 * Attaches context to Unity crash reports as user metadata: a device id and app version at start,
 * and the scene name on each single-mode load. While in a Photon room, it also records the room
 * name, master-client status and a player count refreshed every 20 real-time seconds. Connecting
 * to the master server clears the room fields again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class CustomCrashHelper : MonoBehaviourPunCallbacks
{
    void Start()
    {
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("id", SystemInfo.deviceUniqueIdentifier);
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("garranexVersion", UpdateAvailableHelper.thisAppVersionNum.ToString());

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Additive loads are ignored, so the scene field keeps naming the main scene.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        //single means its just switched over
        if (mode == LoadSceneMode.Single)
        {
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("scene", scene.name);
        }

    }

    public override void OnJoinedRoom()
    {
        if (PhotonNetwork.CurrentRoom != null)
        {
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("punRoom", PhotonNetwork.CurrentRoom.Name);
        }
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("isMaster", PhotonNetwork.IsMasterClient.ToString());

        // Started by name so OnLeftRoom can stop it with the same string.
        StartCoroutine("GetPlayerCount");
    }

    public override void OnLeftRoom()
    {
        StopCoroutine("GetPlayerCount");
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("isMaster", PhotonNetwork.IsMasterClient.ToString());
    }

    /// <summary>
    /// Runs on every connection to the master server, including after leaving a room; the
    /// room-specific keys are cleared by passing null.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        //clear the custom room when we go out.
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("punRoom", null);
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("punCount", null);
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("isMaster", null);
    }

    IEnumerator GetPlayerCount()
    {
        // Loops until OnLeftRoom stops it; the null check skips a tick when no room is current.
        while (true)
        {
            if (PhotonNetwork.CurrentRoom != null)
            {
                UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("punCount", PhotonNetwork.CurrentRoom.PlayerCount.ToString());
            }
            yield return new WaitForSecondsRealtime(20);
        }
    }
}
