/*
 * Switches name visibility by changing the cull distance of the SuperSmall layer through a
 * CullDistanceHelper each time a pointer is released on this element, and swaps the muted and
 * active icons to match. It destroys itself in single-player mode and starts unmuted without a
 * toast.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NoNamesSwitch : MonoBehaviour, IPointerUpHandler
{
    int layerNum = 18;

    public GameObject mutedIcon;
    public GameObject activeIcon;

    bool isMuted;

    public CullDistanceHelper thisCullDistHelper;

    private void Awake()
    {
        if (Unity.RemoteConfig.ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode) {
            Destroy(gameObject);
        }
    }

    void Start() {
        layerNum = LayerMask.NameToLayer("SuperSmall");

        Unmute(true);
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (!isMuted) {
            Mute();
        }
        else {
            Unmute();
        }
    }

    void Mute() {
        isMuted = true;
        // A distance of 0.0001 culls the layer's objects at almost any range, while Unmute's 100
        // shows them out to that distance.
        thisCullDistHelper.layerCullDistances[layerNum] = 0.0001f;
        thisCullDistHelper.UpdateLayerCullDist();
        ToastManager.instance.showToast("Hiding names");

        mutedIcon.SetActive(true);
        activeIcon.SetActive(false);
    }

    void Unmute(bool silent = false) {
        isMuted = false;
        thisCullDistHelper.layerCullDistances[layerNum] = 100f;
        thisCullDistHelper.UpdateLayerCullDist();
        if (!silent)  ToastManager.instance.showToast("Showing names");

        mutedIcon.SetActive(false);
        activeIcon.SetActive(true);
    }
}
