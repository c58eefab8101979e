/*
 * Moves the local player into a Photon interest group when its sync component enters this trigger.
 * Remote players' copies and single-player sessions are ignored.
 */
using UnityEngine;

public class EntryIGTrigger : MonoBehaviour
{
    public byte targetInterestGroup;
    private void OnTriggerEnter(Collider other)
    {
        if (Unity.RemoteConfig.ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode)
        {
            return;
        }

        var player = other.GetComponent<GARRANEXPlayerSyncScript>();
        if (player == null) return;

        var pView = player.photonView;
        if(pView != null)
        {
            if (pView.IsMine)
            {
                player.ChangeMyInterestGroup(targetInterestGroup);
            }
        }
    }
}
