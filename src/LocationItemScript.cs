/*
 * Teleports the local player to a random spot near the target transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationItemScript : MonoBehaviour
{
    public Transform target;

    /// <summary>
    /// Random.Range with ints excludes the maximum, so the x and z offsets are whole units from -2
    /// to 2.
    /// </summary>
    public void GoToLocation() {
        // get item transform
        Vector3 pos = target.position + new Vector3(Random.Range(-2, 3), 0, Random.Range(-2, 3));
        
        // move there
        PlayerAnimationManager.instance.TeleportTo(pos);
    }
}
