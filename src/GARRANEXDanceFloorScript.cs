/*
 * Radio for the dance floor. Start applies an optional station URL from the remote config key
 * "radio" and hides the visuals. Play and Stop then switch the stream, the spectrum visuals and
 * the background-music suppression together.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.Radio;
using Unity.RemoteConfig;

public class GARRANEXDanceFloorScript : MonoBehaviour
{
    public RadioPlayer radioPlayer;
    public GameObject spectrumManager;
    public GameObject visualization;
    void Start()
    {
        // When the key is missing or blank, the station keeps its own URL.
        string manualUrl = ConfigManager.appConfig.GetString("radio","");
        if (!string.IsNullOrEmpty(manualUrl))
        {
            radioPlayer.Station.Url = manualUrl;
        }
        // The visuals stay hidden until PlayRadio turns them on.
        spectrumManager.SetActive(false);
        visualization.SetActive(false);
    }

    public void PlayRadio()
    {
        radioPlayer.Play();
        spectrumManager.SetActive(true);
        visualization.SetActive(true);
        GARRANEXSoundManager.instance.SuppressBackgroundMusic(true);
    }

    public void StopRadio()
    {
        radioPlayer.Stop();
        spectrumManager.SetActive(false);
        visualization.SetActive(false);
        GARRANEXSoundManager.instance.SuppressBackgroundMusic(false);
    }

    void Update()
    {
        
    }
}
