/*
 * Highlights one image per day-cycle option. SetDayCycle colours the chosen index and asks
 * SkyboxSwitcher to switch the sky over the network. Enabling the object only syncs the colours to
 * the switcher's current index, without sending anything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DayCycleHelper : MonoBehaviour
{
    public List<Image> DayCycleImages = new List<Image>();
    public Color onColor;
    public Color offColor;

    private void OnEnable()
    {
        //when turning on hook to actual value
        if (SkyboxSwitcher.instance) SetDayCycleSilent(SkyboxSwitcher.instance.currentIndex);
    }
    public void SetDayCycle(int index)
    {
        for (int i = 0; i < DayCycleImages.Count; i++)
        {
            // An index outside the list leaves every image in the off colour.
            if (i != index)
            {
                DayCycleImages[i].color = offColor;
            } else
            {
                DayCycleImages[i].color = onColor;
            }
        }
        SkyboxSwitcher.instance.SwitchSkyNetworked(index);

    }

    void SetDayCycleSilent(int index)
    {
        for (int i = 0; i < DayCycleImages.Count; i++)
        {
            if (i != index)
            {
                DayCycleImages[i].color = offColor;
            }
            else
            {
                DayCycleImages[i].color = onColor;
            }
        }
    }
}
