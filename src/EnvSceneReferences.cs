/*
 * Scene-level singleton that other scripts read through instance. It holds the player camera,
 * banner, local name object, chat channel settings, and audio and marker preferences. Awake
 * registers it, and OnDestroy clears the static and its object references.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnvSceneReferences : MonoBehaviour
{
    [Header("Scene References")]
    public Camera playerCam;
    public Image bannerImage;
    public static EnvSceneReferences instance;
    public GameObject localPlayerNameObj;

    [Header("chat prefs")]
    public bool forceChatChannelName = true;
    public string chatChannelNameForced;

    [Header("Scene Prefs")]
    public bool positionalAudio = true; //globally
    public float playerMarkerScale = 3;
    public float otherMarkerScale = 1;
    public float fallOffMultiplier = 1;
    public bool rotateWhereYouLeft = true;
    public bool restartWhereYouLeft;

    public Transform otherPlayerContainer;

    public void TurnOffRotateWhereYouLeft()
    {
        rotateWhereYouLeft = false;
    }

    void Awake()
    {
        // The most recently awakened copy becomes the instance, replacing any earlier one.
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        playerCam = null;
        bannerImage = null;
        localPlayerNameObj = null;
    }
}
