/*
 * Shows the room switcher's join-or-create UI while any collider is inside this trigger, passing
 * the two prompt texts, target scene and room prefix, and hides that UI again on exit.
 */
using UnityEngine;
using Managers;
using UnityEngine.SceneManagement;

public class PrivateRoomSwitchTrigger : MonoBehaviour
{
    public string roomPrefix;
    public string targetSceneName;

    [Header("Visible Stuff")]
    public string actionText1 = "Game for XYZ?";
    public string actionText2 = "Secret Key:";

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnTriggerEnter(Collider other) {
        
        // When no switcher instance exists, nothing happens.
        if (RoomSwitcher.instance) {
            RoomSwitcher.instance.ShowJoinCreateUI(actionText1, actionText2, targetSceneName, roomPrefix);    
        }
    }

    private void OnTriggerExit(Collider other) {

        if (RoomSwitcher.instance) {
            RoomSwitcher.instance.HideJoinCreateUI();
        } 
    }
}
