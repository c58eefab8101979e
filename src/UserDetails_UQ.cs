/*
 * Collects a first and last name, stores them in ObscuredPrefs and moves on to StagingScene. Start
 * fills the fields from stored values without firing change events. NextClicked requires both
 * fields to be non-empty and saves them trimmed. BackClicked returns to PasswordScene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.Storage;

public class UserDetails_UQ : MonoBehaviour
{
    public TMP_InputField firstNameIF;
    public TMP_InputField lastNameIF;

    void Start()
    {
        if(ObscuredPrefs.HasKey("firstName"))
		{
            // SetTextWithoutNotify fills the field without invoking its onValueChanged listeners.
            firstNameIF.SetTextWithoutNotify(ObscuredPrefs.GetString("firstName", ""));
		}

        if (ObscuredPrefs.HasKey("lastName"))
        {
            lastNameIF.SetTextWithoutNotify(ObscuredPrefs.GetString("lastName", ""));
        }

        Debug.Log("user deets sceen");
    }

    public void NextClicked()
	{
        if(string.IsNullOrEmpty(lastNameIF.text) || string.IsNullOrEmpty(firstNameIF.text))
		{
            ToastManager.instance.showToast("Complete all fields");
            return;
		}

        // Values are stored trimmed, so the fields filled from storage on the next visit have no
        // surrounding spaces.
        ObscuredPrefs.SetString("firstName", firstNameIF.text.Trim());
        ObscuredPrefs.SetString("lastName", lastNameIF.text.Trim());

        SceneManager.LoadScene("StagingScene");
    }

    public void BackClicked()
	{
        SceneManager.LoadScene("PasswordScene");
    }
}
