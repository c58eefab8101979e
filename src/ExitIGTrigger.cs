/*
 * When the local player's synced object leaves this trigger, moves that player back to the default
 * interest group; remote players and other colliders are ignored.
 */
using UnityEngine;
using Photon.Pun;


public class ExitIGTrigger : MonoBehaviour
{
    private void OnTriggerExit(Collider other)
    {
        GARRANEXPlayerSyncScript thisTarget = other.GetComponent<GARRANEXPlayerSyncScript>();
        if (thisTarget == null)
        {
            return;
        }
        PhotonView thisPV = thisTarget.photonView;


        if (thisPV != null && thisPV.IsMine)
        {
            thisTarget.ChangeMyInterestGroup(GARRANEXPlayerSyncScript.defaultInterestGroup, false);
        }
    }
}
