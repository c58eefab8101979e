/*
 * Toggles a play button around a YouTube player. Clicking play hides the button, stops the player,
 * plays its configured URL and suppresses background music. A finished video or a trigger exit
 * shows the button again, stops playback and restores the music.
 */
using UnityEngine;

public class VideoPlayButtonScript : MonoBehaviour
{
    public YoutubePlayer myYouTubePlayer;
    public GameObject playButton;

    // Start is called before the first frame update
    void Start()
    {
    }

	public void OnVideoPlayClicked()
	{
        playButton.SetActive(false);
        myYouTubePlayer.Stop();
        myYouTubePlayer.Play(myYouTubePlayer.youtubeUrl);
        GARRANEXSoundManager.instance.SuppressBackgroundMusic(true);
    }

	public void OnVideoFinished()
	{
        playButton.SetActive(true);
        myYouTubePlayer.Stop();
        GARRANEXSoundManager.instance.SuppressBackgroundMusic(false);
    }

	public void OnPlayerExitTrigger()
	{
		playButton.SetActive(true);
		myYouTubePlayer.Stop();
		GARRANEXSoundManager.instance.SuppressBackgroundMusic(false);
	}
}
