/*
 * One row of the participant list, holding the player's name label; its wave action now only
 * reports that the feature is deprecated.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


public class ParticipantItemScript : MonoBehaviour
{
    bool justClicked = false;

    public TextMeshProUGUI playerNameText;
    public string userName;

    /// <summary>
    /// ContextMenu lets the method run from the component's menu in the Unity inspector.
    /// </summary>
    [ContextMenu("DO")]
    public void OnWaveClicked()
    {
        ToastManager.instance.showToast("WAVE IS DEPRECATED! REMOVE NOW!");

        GARRANEXDebug.LogError("wave deprecated! remove asasp");
    }

    /// <summary>
    /// Clears justClicked after 10 s of real time.
    /// </summary>
    IEnumerator CoolDown()
    {
        yield return new WaitForSecondsRealtime(10f);

        justClicked = false;
    }

}
