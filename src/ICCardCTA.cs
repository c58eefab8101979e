/*
 * Offers an ID card call-to-action when a collider enters this trigger, unless the idcard flag is
 * already saved, and hides it on exit. The CTA button's handler stops the autobot prompts and
 * reports the idcard task as completed.
 */
using UnityEngine;
using CodeStage.AntiCheat.Storage;
using UnityEngine.Events;

public class ICCardCTA : MonoBehaviour
{
    public string messageText = "Action text";
    public string buttonText = "Button";
    public bool showButton = true;
    public bool notForKids;

    public AutobotSimpleScript autoBotScript;

    public UnityEvent myEvent;

    void Start()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        Debug.Log("id card trigger enter");
        if(ObscuredPrefs.GetBool("idcard", false))
        {
            return;
        }
        Debug.Log("ID CARD will show CTA");
        CTAHelper.instance.SetupAndShowCTA(messageText, buttonText, myEvent, showButton);
    }

    /// <summary>
    /// Any collider leaving hides the CTA, whatever the idcard flag.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        CTAHelper.instance.ShowCTA(false);
    }

    public void CollectIDCTAClicked()
    {
        autoBotScript.StopAsking();
        autoBotScript.stopAsking = false;
        TaskBadgeManager.instance.TaskCompleted("idcard");
    }
}
