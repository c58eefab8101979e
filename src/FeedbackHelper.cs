/*
 * Shows a survey prompt a remote-config delay after each start (420 s by default) until the survey
 * has been opened once. Clicking the survey button saves that flag in ObscuredPrefs and opens the
 * configured address, or a built-in fallback when the config value is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.RemoteConfig;

public class FeedbackHelper : MonoBehaviour
{
    public GameObject FeedbackContent;
    private float showDelay = 420;

    private void Start()
    {
        showDelay = ConfigManager.appConfig.GetFloat("surveyDelay", 420);

        FeedbackContent.SetActive(false);
        if (CodeStage.AntiCheat.Storage.ObscuredPrefs.GetBool("FeedbackProvided", false))
        {
            return;
        }
        StartCoroutine(ShowFeedbackMaybe());
    }

    void ShowFeedbackPrompt()
    {
        FeedbackContent.SetActive(true);
    }

    public void ShowSurveyClicked()
    {
        CodeStage.AntiCheat.Storage.ObscuredPrefs.SetBool("FeedbackProvided", true);
        string url = ConfigManager.appConfig.GetString("survey", "");

        if(string.IsNullOrEmpty(url))
        {
            url = "https://feedback.example/forms/virtual_campus_feedback";
        }

        Application.OpenURL(url);        
    }

    IEnumerator ShowFeedbackMaybe()
    {
        // A real-time wait, so a zero timeScale does not hold the prompt back.
        yield return new WaitForSecondsRealtime(showDelay);
        ShowFeedbackPrompt();
    }
}
