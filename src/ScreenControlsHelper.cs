/*
 * Drives a presenter control panel from the room custom property 'pres', which holds the presenter
 * as 'nickname,actorNumber'. Start decides whether this user may use the controls.
 * UpdateControlsVisibility reads 'pres' and shows a take-over button, slide or video controls for
 * the local presenter, or the other presenter's name. Property updates re-run it, and the master
 * client clears 'pres' when the listed actor has left. Every panel method does nothing unless
 * okToGo is set and controlsContainer is active.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using TMPro;

public class ScreenControlsHelper : MonoBehaviourPunCallbacks 
{
    public static ScreenControlsHelper instance;

    [Header("UI References")]
    public GameObject panelTitle, closeControlsButton, confettiButton, nextSlideButton, prevSlideButton, editContentButton, playVideoButton, pauseVideoButton, videoSliderObj, presenterControlsButton, controlsContainer;
    public TextMeshProUGUI presenterNameText;
    public GameObject isPresentingGO;
    TextMeshProUGUI titleText;

    public bool showControlsOnStart = true;
    /// <summary>
    /// Set in Start, true for admins, or for everyone when onlyAdmin is false; it gates every panel
    /// change and property write.
    /// </summary>
    public bool okToGo = false;
    /// <summary>
    /// Reused for each property write and cleared first, so only 'pres' is sent.
    /// </summary>
    Hashtable hash = new Hashtable();
    public bool iAmPresenter;
    /// <summary>
    /// This client's presenter id, which is compared against 'pres'.
    /// </summary>
    string myUserName;
    
    [Header("True for auditorium")]
    public bool isAuditorium = false;
    [Header("Prefs")]
    public bool onlyAdmin = true;


    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
        hash = null;
        presenterNameText = null;
        titleText = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        titleText = panelTitle.GetComponent<TextMeshProUGUI>();
        okToGo = false;

        if (onlyAdmin)
        {
            if (Managers.FirebaseManager.instance.userInfoManager.isUserAdmin())
                okToGo = true;
        }
        else
        {
            okToGo = true;
        }

        // The nickname and actor number joined by a comma; for example, nickname guest with actor
        // 7 gives 'guest,7'.
        myUserName = $"{PhotonNetwork.NickName},{PhotonNetwork.LocalPlayer.ActorNumber}";

        // Deactivated first, so with showControlsOnStart the container becomes visible only if
        // okToGo allows it.
        controlsContainer.SetActive(false);

        if (showControlsOnStart) 
            ShowControlsContainerMaybe();
        else
            HideControlsContainer();
    }

    /// <summary>
    /// Sets container visibility from okToGo, then refreshes the panel; the refresh changes nothing
    /// unless the container is active.
    /// </summary>
    public void ShowControlsContainerMaybe()
    {
        if (okToGo)
            controlsContainer.SetActive(true);
        else
            controlsContainer.SetActive(false);
        UpdateControlsVisibility();
    }
    

    public void HideControlsContainer()
    {
        controlsContainer.SetActive(false);
    }

    /// <summary>
    /// A change to 'pres' re-evaluates the whole panel, while 'isYT' swaps only the local
    /// presenter's controls. Video mode passes false so the pause button shows without reading
    /// player state.
    /// </summary>
    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (!okToGo)
            return;

        if (propertiesThatChanged.ContainsKey("pres"))
            UpdateControlsVisibility();
        
        if (propertiesThatChanged.ContainsKey("isYT"))
        {
            if (!iAmPresenter)
                return;
            
            if ((bool)propertiesThatChanged["isYT"])
                ShowVideoControls(false);
            else
                ShowPDFControls();
        }
    }

    // To be called only when I am master client
    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        // Check if the presenter is still there, and whether i am the master client. Only then check for the presenter and move on.
        if (PhotonNetwork.IsMasterClient)
            CheckIfPresenterIsThere();
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        if (PhotonNetwork.IsMasterClient)
            CheckIfPresenterIsThere();
    }

    /// <summary>
    /// An empty or absent 'pres' means nobody is presenting. A match with myUserName makes this
    /// client the presenter, shows controls for the current content and asks Photon to make this
    /// client master. Any other value shows that presenter's name.
    /// </summary>
    void UpdateControlsVisibility()
    {
        if (!okToGo)
            return;

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("pres"))
        {
            string pres = (string)PhotonNetwork.CurrentRoom.CustomProperties["pres"];
            // Do this if someone is presenting
            if (string.IsNullOrEmpty(pres)) { // there is nobody presenting
                iAmPresenter = false;
                ShowPresenterControlsButton();
                return;
            }


            if (pres.Equals(myUserName))
            {
                iAmPresenter = true;

                if (YouTubeScreenHelper.instance.isYouTube)
                    ShowVideoControls();
                else
                    ShowPDFControls();

                if (!PhotonNetwork.IsMasterClient)
                    PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
                return;
            }
            else
            {
                iAmPresenter = false;
                ShowPresenterDeets(pres);
                return;
            }
        }
        else
        {
            iAmPresenter = false;
            ShowPresenterControlsButton();
        }
    }

    /// <summary>
    /// Left Shift with U, I, O or P forces each panel state, and P uses a placeholder id. These
    /// still obey the okToGo and container checks.
    /// </summary>
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKeyDown(KeyCode.U))
                ShowPresenterControlsButton();
            
            if (Input.GetKeyDown(KeyCode.I))
                ShowPDFControls();

            if (Input.GetKeyDown(KeyCode.O))
                ShowVideoControls();

            if (Input.GetKeyDown(KeyCode.P))
                ShowPresenterDeets("FirstName LastName,10");
        }
    }

    /// <summary>
    /// Shows only the title and the button for taking over as presenter.
    /// </summary>
    void ShowPresenterControlsButton()
    {
        if (!okToGo)
            return;

        if (!controlsContainer.activeInHierarchy)
            return;

        titleText.text = "Presenter";
        panelTitle.SetActive(true);
        closeControlsButton.SetActive(false);
        if (confettiButton) confettiButton.SetActive(false);
        nextSlideButton.SetActive(false);
        prevSlideButton.SetActive(false);
        editContentButton.SetActive(false);
        playVideoButton.SetActive(false);
        pauseVideoButton.SetActive(false);
        videoSliderObj.SetActive(false);
        presenterControlsButton.SetActive(true);
        isPresentingGO.SetActive(false);
    }

    void ShowPDFControls()
    {
        if (!okToGo)
            return;

        if (!controlsContainer.activeInHierarchy)
            return;

        titleText.text = "PDF Controls";
        panelTitle.SetActive(true);
        closeControlsButton.SetActive(true);
        if (confettiButton) confettiButton.SetActive(true);
        nextSlideButton.SetActive(true);
        prevSlideButton.SetActive(true);
        editContentButton.SetActive(true);
        playVideoButton.SetActive(false);
        pauseVideoButton.SetActive(false);
        videoSliderObj.SetActive(false);
        presenterControlsButton.SetActive(false);
        isPresentingGO.SetActive(false);
    }

    /// <summary>
    /// With check true, play or pause is chosen by whether the video player is playing; with false,
    /// the pause button is shown.
    /// </summary>
    public void ShowVideoControls(bool check = true)
    {
        if (!okToGo)
            return;

        if (!controlsContainer.activeInHierarchy)
            return;

        titleText.text = "Video Controls";
        panelTitle.SetActive(true);
        closeControlsButton.SetActive(true);
        if (confettiButton) confettiButton.SetActive(true);
        nextSlideButton.SetActive(false);
        prevSlideButton.SetActive(false);
        editContentButton.SetActive(true);

        if (check) {
            if (YouTubeScreenHelper.instance.myYouTubePlayerScript.videoPlayer.isPlaying)
            {
                playVideoButton.SetActive(false);
                pauseVideoButton.SetActive(true);
            }
            else
            {
                playVideoButton.SetActive(true);
                pauseVideoButton.SetActive(false);
            }
        } else {
            playVideoButton.SetActive(false);
            pauseVideoButton.SetActive(true);
        }
        videoSliderObj.SetActive(true);
        presenterControlsButton.SetActive(false);
        isPresentingGO.SetActive(false);
    }

    /// <summary>
    /// Shows only the presenter-info element. The name is the text before the first comma of the
    /// id, so 'guest,7' shows 'guest'.
    /// </summary>
    void ShowPresenterDeets(string thisPres)
    {
        if (!okToGo)
            return;

        if (!controlsContainer.activeInHierarchy)
            return;

        panelTitle.SetActive(false);
        closeControlsButton.SetActive(false);
        if (confettiButton) confettiButton.SetActive(false);
        nextSlideButton.SetActive(false);
        prevSlideButton.SetActive(false);
        editContentButton.SetActive(false);
        playVideoButton.SetActive(false);
        pauseVideoButton.SetActive(false);
        videoSliderObj.SetActive(false);
        presenterControlsButton.SetActive(false);
        isPresentingGO.SetActive(true);
        
        var snA = thisPres.Split(',');
        presenterNameText.text = snA[0];
    }

    /// <summary>
    /// Writes this client's id without an expected-value check, so it replaces any current
    /// presenter; every client then reacts in OnRoomPropertiesUpdate.
    /// </summary>
    public void TryBecomePresenter()
    {
        if (!okToGo)
            return;

        hash.Clear();
        hash.Add("pres", myUserName);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
    }

    /// <summary>
    /// Writing null removes the key in rooms created with DeleteNullProperties, as RoomSwitcher's
    /// rooms are. UpdateControlsVisibility treats a missing key and an empty value alike, as nobody
    /// presenting.
    /// </summary>
    public void StopBeingPresenter()
    {
        if (!okToGo)
            return;

        if (!iAmPresenter)
            return;

        hash.Clear();
        hash.Add("pres", null);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
    }

    /// <summary>
    /// The actor number is read from the text after the last comma, so a comma in a nickname does
    /// not change it. Example: with 'guest,7' set and actor 7 no longer in the room, 'pres' is
    /// cleared.
    /// </summary>
    void CheckIfPresenterIsThere()
    {
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("pres"))
        {
            var presenter = (string)PhotonNetwork.CurrentRoom.CustomProperties["pres"];
            var strArray = presenter.Split(',');
            int pNum = -1;
            int.TryParse(strArray[strArray.Length - 1], out pNum);
            if (pNum>=0 && PhotonNetwork.CurrentRoom.GetPlayer(pNum) == null)
            {
                // the previous presenter left the room. make it vacant
                hash.Clear();
                hash.Add("pres", null);
                PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
            }
        }
    }
}
