/*
 * Shows a call-to-action while a collider is in the trigger, and its button fires myEvent. Start
 * adds SwitchRoomToTarget to that event, so clicking moves to the target room and scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class RoomSwitchButton : MonoBehaviour
{

    public string targetRoomName;
    public string targetSceneName;

    [Header("Visible Stuff")]
    public string messageText = "Action text";
    public string buttonText = "Button";
    public bool showButton = true;
    public UnityEvent myEvent;

    [Header("Dimension toggle")]
    public bool ignoreDimensions;

    // Start is called before the first frame update
    void Start()
    {
        myEvent.AddListener(SwitchRoomToTarget);
    }

    public void SwitchRoomToTarget() {

        
        if (RoomSwitcher.instance) {
            // When no switcher instance exists, nothing happens.
            RoomSwitcher.instance.SwitchRoomTo(targetRoomName, targetSceneName, ignoreDimensions);
        }
    }

    private void OnTriggerEnter(Collider other) {
        
        CTAHelper.instance.SetupAndShowCTA(messageText, buttonText, myEvent, showButton);
    }

    private void OnTriggerExit(Collider other) {
        
        CTAHelper.instance.ShowCTA(false);
    }

    private void OnDestroy() {
        // Removes the listeners added in code, including the one from Start; persistent listeners
        // set in the Inspector stay.
        myEvent.RemoveAllListeners();
    }

    
}
