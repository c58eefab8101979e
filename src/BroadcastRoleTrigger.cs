/*
 * Makes the local voice a broadcaster while a collider is inside this trigger and an audience
 * member after it leaves; nothing happens if no BroadcastVoiceHelper instance exists.
 */
using UnityEngine;

public class BroadcastRoleTrigger : MonoBehaviour {


    private void OnTriggerEnter(Collider other)
    {

        if (BroadcastVoiceHelper.instance)
        {
					BroadcastVoiceHelper.instance.ChangeToBroadcaster();
        }

    }



    private void OnTriggerExit(Collider other)
    {

        if (BroadcastVoiceHelper.instance)
        {
            BroadcastVoiceHelper.instance.ChangeToAudience();
        }

    }
}
