/*
 * Toggles HD rendering through ResolutionManager on pointer release and keeps the on and off icons
 * in step. Start reads the saved HDOn preference to choose the first icon state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.Storage;

public class HDToggleScript : MonoBehaviour, IPointerUpHandler
{
    public List<GameObject> toggleThese = new List<GameObject>();
    public List<LODGroup> LODGroups = new List<LODGroup>();


    public GameObject offIcon;
    public GameObject onIcon;

    bool isOn = true;

    public bool forceHDOn;

    public bool disable;

    // Start is called before the first frame update
    void Start()
    {
        // A missing key counts as on.
        if (!ObscuredPrefs.GetBool("HDOn", true))
        {
            isOn = false;
            offIcon.SetActive(true);
            onIcon.SetActive(false);
        }
        else
        {
            isOn = true;
            offIcon.SetActive(false);
            onIcon.SetActive(true);
        }

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (isOn)
        {
            TurnOff();
        }
        else
        {
            TurnOn();
        }
    }

    void TurnOff()
    {
        isOn = false;
        ToastManager.instance.ShowToast("HD turned off");
        offIcon.SetActive(true);
        onIcon.SetActive(false);
        // Without a ResolutionManager, only the icons and the toast change.
        if (ResolutionManager.instance)
        {
            ResolutionManager.instance.HDOff();
        }
    }

    void TurnOn()
    {
        isOn = true;
        ToastManager.instance.ShowToast("HD turned on");
        offIcon.SetActive(false);
        onIcon.SetActive(true);
        if (ResolutionManager.instance)
        {
            ResolutionManager.instance.HDOn();
        }
    }
}
