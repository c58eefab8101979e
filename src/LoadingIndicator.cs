/*
 * Persistent singleton overlay with a spinner, shown during loading. One overload uses a light or
 * invisible blocker with a black spinner and clears the text. The other uses a dark blocker with a
 * white spinner and the given text. Any change of active scene hides it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingIndicator : MonoBehaviour
{
    [SerializeField]
    GameObject Canvas;

    [SerializeField]
    Image overlay, spinnerImage;

    [SerializeField]
    TextMeshProUGUI progressText;

    [SerializeField]
    Color darkBlockerColor, lightBlockerColor, invisibleBlockerColor;

    // Assign this for singleton!
    public static LoadingIndicator instance;

    void Awake() {
        // singleton boot
        if (instance == null) {
            instance = this;
        } else if (instance != this)  {
             Destroy (gameObject);
             return;
        }
        DontDestroyOnLoad (gameObject);
        // Only the surviving instance subscribes, so the handler is attached once.
        SceneManager.activeSceneChanged += ChangedActiveScene;

        Canvas.SetActive(false);
    }

    /// <summary>
    /// Passing false only hides the canvas; colours and text stay as they were.
    /// </summary>
    public void ShowLoadingIndicator(bool state, bool showOverlay = true) {
        Canvas.SetActive(state);

        if (state) {
            // it's loading..
            progressText.text = "";
            spinnerImage.color = Color.black;
            if (showOverlay) {
                overlay.color = lightBlockerColor;
            } else {
                overlay.color = invisibleBlockerColor;
            }
        }
    }

    public void ShowLoadingIndicator(bool state, string progText) {
        Canvas.SetActive(state);

        if (state) {
            // it's loading..
            overlay.color = darkBlockerColor;
            progressText.text = progText;
            spinnerImage.color = Color.white;
        }
    }

    // Scene load
    void ChangedActiveScene(Scene current, Scene next)
    {
        Canvas.SetActive(false);
    }
}
