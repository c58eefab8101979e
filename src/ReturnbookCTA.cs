/*
 * Offers a book-return prompt while a collider is inside the trigger and the stored hasBook flag
 * is set. The click handler clears that flag, resets the bot's asking state and reports the borrow
 * task as done.
 */
using UnityEngine;
using UnityEngine.Events;
using CodeStage.AntiCheat.Storage;
using TMPro;

public class ReturnbookCTA : MonoBehaviour
{
    public string messageText = "Action text";
    public string buttonText = "Button";
    public bool showButton = true;
    public bool notForKids;
    public AutobotSimpleScript autoBotScript;

    public UnityEvent myEvent;

    public void ReturnCTAClicked() {
        ObscuredPrefs.SetBool("hasBook", false);
        autoBotScript.StopAsking();
        // The flag is set to false after StopAsking runs, so whatever that call leaves in it is
        // overwritten.
        autoBotScript.stopAsking = false;

        // The toast depends on the stored borrow flag, but the task completion below is reported
        // in every case.
        if (ObscuredPrefs.GetBool("borrow")) {
            ToastManager.instance.showToast("You returned a book!");
        }
        TaskBadgeManager.instance.TaskCompleted("borrow");
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnTriggerEnter(Collider other) {
        Debug.Log("return book trigger enter");
        
        if (!ObscuredPrefs.GetBool("hasBook", false)) {
            return;
        }

        Debug.Log("Will show return book CTA");
        CTAHelper.instance.SetupAndShowCTA(messageText, buttonText, myEvent, showButton);
    }

    private void OnTriggerExit(Collider other) {
        CTAHelper.instance.ShowCTA(false);
    }
}
