/*
 * Keeps the minimap camera above the player by copying playerRef's x and z in LateUpdate while
 * keeping its own height. The minimap canvas is shown on Start, and the static instance lives
 * until destroy.
 */
using UnityEngine;

public class MinimapCamScript : MonoBehaviour
{
    public static MinimapCamScript instance;

    public GameObject minimapCanvas;
    public Transform playerRef;

    private void Awake() {
        instance = this;
    }

    private void OnDestroy() {
        instance = null;
        minimapCanvas = null;
        playerRef = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Show minimap canvas
        minimapCanvas.SetActive(true);
    }

    private void LateUpdate() {
        // With no player assigned, the camera stays where it is.
        if (playerRef == null)
            return;
        
        Vector3 pos = playerRef.position;
        // Keeps this camera's own height, so only horizontal movement is followed.
        pos.y = transform.position.y;
        transform.position = pos;
    }
}
