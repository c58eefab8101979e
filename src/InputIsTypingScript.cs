/*
 * Select and deselect hooks for input fields that set and clear the shared AppManager.isTyping
 * flag.
 */
using UnityEngine;

public class InputIsTypingScript : MonoBehaviour
{
    public void OnIFSelected() {
        AppManager.isTyping = true;
    }

    public void OnIFDeselected() {
        AppManager.isTyping = false;
    }
}
