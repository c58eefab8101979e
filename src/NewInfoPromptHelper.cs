/*
 * Shows a prompt canvas with the given text and hides it again, through one static instance. The
 * canvas starts hidden in Awake, and OnDestroy drops the UI references.
 */
using TMPro;
using UnityEngine;

public class NewInfoPromptHelper : MonoBehaviour
{
    public static NewInfoPromptHelper instance;

    public TextMeshProUGUI infoPromptText;

    public GameObject infoPromptCanvas;

    void Awake() {
        instance = this;

        infoPromptCanvas.SetActive(false);
    }

    void OnDestroy() {
        infoPromptText = null;
        infoPromptCanvas = null;
    }

    public void ShowThisInfoPrompt (string thisText) {
        // set text
        infoPromptText.text = thisText;

        // active
        infoPromptCanvas.SetActive(true);
    }

    public void HideThisInfoPrompt () {
        infoPromptCanvas.SetActive(false);
    }
}
