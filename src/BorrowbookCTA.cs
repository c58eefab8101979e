/*
 * Shows a borrow-book call-to-action while a collider is inside this trigger and hides it on exit.
 * The CTA button raises myEvent, and BorrowCTAClicked is the handler that records the borrow in
 * the "hasBook" ObscuredPrefs flag. Start clears that flag, so every scene load begins without a
 * book.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.Storage;

public class BorrowbookCTA : MonoBehaviour
{
    public bool notForKids;  //toggle this by level

    public string messageText = "Action text";
    public string buttonText = "Button";
    public bool showButton = true;

    public AutobotSimpleScript autoBotScript;

    public UnityEvent myEvent;

    private void Start()
    {
        ObscuredPrefs.SetBool("hasBook", false);
    }

    private void OnTriggerEnter(Collider other)
    {
        print("borrow book trigger enter");
        // Once the flag is set, re-entering the trigger shows nothing until the next Start resets
        // it.
        if (ObscuredPrefs.GetBool("hasBook", false)) { return; }
        // With notForKids set, the CTA is suppressed on level 2 only.
        if (notForKids && GARRANEXGameManager.myLevel == 2)
        {
            return;
        }

        print("borrow book will show CTA");
        CTAHelper.instance.SetupAndShowCTA(messageText, buttonText, myEvent, showButton);
    }

    private void OnTriggerExit(Collider other)
    {
        CTAHelper.instance.ShowCTA(false);
    }

    public void BorrowCTAClicked()
    {
        ObscuredPrefs.SetBool("hasBook", true);
        autoBotScript.StopAsking();
        autoBotScript.stopAsking = false;
        ToastManager.instance.showToast("You borrowed a book!");
    }



}
