/*
 * Avatar picker that loads prefabs by name from Resources under a fixed prefix and shows one at a
 * time under avatarHolder, cycling with arrow keys or buttons. Every change saves the index and
 * name to ObscuredPrefs, and Start restores the saved index. Start also hides and disconnects
 * chat, clears AppManager's position and rotation caches, fetches remote config, and pauses the
 * resource unloader until Go is clicked. A help panel opens automatically on the first run only,
 * tracked by a pref flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.Storage;

public class AvatarRenderer : MonoBehaviour
{
    public static AvatarRenderer instance;

    GameObject currentAvatar;
    public Transform avatarHolder;
    List<string> avatarNamesRef;
    int currentIndex;
    string currentName;

    string resourcePathPrefix = "GARRANEXAvatars/";

    [Header("help")]
    public GameObject helpContent;
    public GameObject helpButton;
    /// <summary>
    /// cooldown is reset to 0.3 s on each avatar change and gates keys in Update, so a held arrow
    /// steps about three avatars per second.
    /// </summary>
    bool helpShown; float cooldown;
    void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        helpContent = null;
        helpButton = null;
        avatarNamesRef = null;
        avatarHolder = null;
        currentAvatar = null;
    }

    void Start()
    {

        ResetState();

        avatarNamesRef = AppManager.avatarNames;

        helpButton.SetActive(true);
        // Used when no choice has been saved; it is clamped the same way a saved index is.
        currentIndex = 87;
        if (ObscuredPrefs.HasKey("avatarIndex"))
        {
            currentIndex = ObscuredPrefs.GetInt("avatarIndex");
            currentName = ObscuredPrefs.GetString("avatarName");
        }
        // Keeps the index within the list; for example, a saved 120 with 100 names becomes 99.
        currentIndex = Mathf.Clamp(currentIndex, 0, avatarNamesRef.Count - 1);
        ShowThisAvatar(currentIndex);



        if (ObscuredPrefs.GetInt("avatarHelpShown") == 0)
        {
            ObscuredPrefs.SetInt("avatarHelpShown", 1);
            ShowHelp(true); // help is off by default, therefore this code executes only once
        }

        if (GARRANEXResourceUnloader.instance)
        {
            GARRANEXResourceUnloader.instance.StopRepeatUnload();
        }
    }

    void ResetState()
    {
        if (ChatManager.instance)
        {
            ChatManager.instance.ShowChatCanvas(false);
            ChatManager.instance.DisconnectChat(null, true);
        }
        AppManager.instance.positionCache.Clear();
        AppManager.instance.rotationCache.Clear();

        RemoteConfigManager.instance.FetchRemoteConfig();

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ShowHelp(false);
        }
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
        }
        else
        {
            // GetKey rather than GetKeyDown lets a held arrow keep stepping, paced by cooldown.
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                ShowPrev();
            }
            else
            if (Input.GetKey(KeyCode.RightArrow))
            {
                ShowNext();
            }

            // Shift+Alt+O wipes every pref, including the saved avatar and the help flag. It sits
            // in the else branch, so it is ignored during cooldown.
            if (Input.GetKey(KeyCode.LeftShift)&& Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.O))
            {
                ToastManager.instance.showToast("Deleting Prefs...");
                ObscuredPrefs.DeleteAll();
            }
        }
    }

    public void ShowHelp(bool state)
    {
        helpShown = state;
        helpContent.SetActive(state);
    }

    public void ToggleHelpOnClick()
    {
        helpShown = !helpShown;
        helpContent.SetActive(helpShown);
    }

    public void ShowPrev()
    {
        currentIndex--;
        // Wraps around, so stepping back from 0 goes to the last avatar.
        if (currentIndex < 0)
        {
            currentIndex = avatarNamesRef.Count - 1;
        }
        ShowThisAvatar(currentIndex);
    }

    public void ShowNext()
    {
        currentIndex++;
        if (currentIndex > avatarNamesRef.Count - 1)
        {
            currentIndex = 0;
        }
        ShowThisAvatar(currentIndex);
    }

    public void OnGoClicked()
    {
        if (currentAvatar)
        {
            // Stops the preview avatar's animation.
            currentAvatar.GetComponent<Animator>().enabled = false;
        }

        if (GARRANEXResourceUnloader.instance)
        {
            // Resumes the unloading that Start paused.
            GARRANEXResourceUnloader.instance.StartRepeatUnload();
        }
    }

    public void SuggestAnAvatar()
    {
        currentIndex = Random.Range(0, avatarNamesRef.Count - 1);
        ShowThisAvatar(currentIndex, false);
    }
    void ShowThisAvatar(int index, bool unloadUnused = true)
    {
        cooldown = .3f;
        if (currentAvatar)
        {
            // The old preview goes before the range check, so an out-of-range index leaves nothing
            // shown.
            DestroyImmediate(currentAvatar);
        }
        if (index < 0 || index > avatarNamesRef.Count - 1)
        {
            return;
        }
        currentName = avatarNamesRef[index];
        currentAvatar = Instantiate(Resources.Load(resourcePathPrefix + currentName)) as GameObject;
        // Removing these components leaves a display-only copy without the player setup or network
        // view.
        Destroy(currentAvatar.GetComponent<PlayerInitScript>());
        Destroy(currentAvatar.GetComponent<Photon.Pun.PhotonView>());
        currentAvatar.transform.SetParent(avatarHolder, false);
        ObscuredPrefs.SetString("avatarName", currentName);
        ObscuredPrefs.SetInt("avatarIndex", currentIndex);

        // SuggestAnAvatar passes false to skip this unload.
        if(unloadUnused)
            Resources.UnloadUnusedAssets();
    }
}
