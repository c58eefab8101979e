/*
 * Shows the loading indicator and loads the scene named in targetScene.
 */
using UnityEngine;

public class GoToSceneHelper : MonoBehaviour
{
    public string targetScene;
    public void GoToTargetScene()
    {
        LoadingIndicator.instance.ShowLoadingIndicator(true, false);
        UnityEngine.SceneManagement.SceneManager.LoadScene(targetScene);
    }
}
