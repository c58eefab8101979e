/*
 * Shows this object's prompt text through the shared prompt helper when any collider enters the
 * trigger, and hides it on exit.
 */
using UnityEngine;

public class NewInfoPromptScript : MonoBehaviour
{
    [TextArea(10, 15)]
    public string infoPromptText;

    void OnTriggerEnter (Collider other) {
        if (NewInfoPromptHelper.instance)
            NewInfoPromptHelper.instance.ShowThisInfoPrompt(infoPromptText);
    }

    void OnTriggerExit (Collider other) {
        if (NewInfoPromptHelper.instance)
            NewInfoPromptHelper.instance.HideThisInfoPrompt();
    }
}
