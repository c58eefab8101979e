/*
 * Copies a contact email read from Remote Config to the system clipboard through a temporary
 * TextEditor and confirms with a toast. When the key is missing or empty, it logs an error and
 * shows a fallback toast instead.
 */
using UnityEngine;

public class ContactUsScript : MonoBehaviour
{
    public void PromptContactUsEmail()
    {
        string email = Unity.RemoteConfig.ConfigManager.appConfig.GetString("contactUsEmail", "");
        if (string.IsNullOrEmpty(email))
        {
            GARRANEXDebug.LogError("Something went wrong with contact us email");
            ToastManager.instance.showToast("Error copying to clipboard. Reach us at contact@venue.example");
            return;
        }

        TextEditor editor = new TextEditor();
        editor.text = email;
        editor.SelectAll();
        editor.Copy();

        ToastManager.instance.showToast("Email address copied to clipboard");
    }
}
