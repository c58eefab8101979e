/*
 * Shows its canvas only while offline; it starts hidden until a status is given.
 */
using UnityEngine;

public class OnlineStatusIndicator : MonoBehaviour
{
    [SerializeField] GameObject statusIndicatorCanvas;

    void Awake() {
        statusIndicatorCanvas.SetActive(false);
    }

    public void ShowStatusIndicator (bool isOnline) {
        statusIndicatorCanvas.SetActive(!isOnline);
    }
}
