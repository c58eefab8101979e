/*
 * Keeps every NetworkedPDFPosterScript under the poster container in step with poster data from
 * the space data manager, and sends admin edits back. A saved edit is written to the database,
 * then an RPC to all clients makes each one re-download that poster by ID and refresh it. The
 * show/hide RPC instead re-checks whether posters are shown and, if so, downloads the whole set.
 * Posters are matched to their data by the posterID string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Managers;
using Photon.Pun;
using Serializables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NetworkedPosterHelper : MonoBehaviourPunCallbacks {

    public static NetworkedPosterHelper instance;

    public Transform posterContainer;

    private List<NetworkedPDFPosterScript> posterList = new List<NetworkedPDFPosterScript>();

    public Dictionary<string, PosterData> fetchedPosters;

    public Material transMaterial;
    public Material standMat;
    public Material whiteMat;

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        instance = null;
        transMaterial = null;
        posterContainer = null;
        fetchedPosters = null;
    }

    /// <summary>
    /// The list includes inactive children, because each poster deactivates itself in Awake; an RPC
    /// handled before this runs finds the list empty and updates nothing.
    /// </summary>
    void Start() {
        // poster list
        posterList = posterContainer.GetComponentsInChildren<NetworkedPDFPosterScript>(true).ToList();

        // deactivate the edit panel
        posterEditCanvas.SetActive(false);

        if (posterList == null || posterList.Count == 0) return;

        SetupAllPosters();
    }

    public void OnAllPosterShowHideChanged () {
        // RpcTarget.All includes this client, so the sender refreshes through the same path as
        // everyone else.
        photonView.RPC("PosterShowHideChangeRPC", RpcTarget.All);
    }

    public void OnThisPosterChanged (string posterID) {
        photonView.RPC("UpdateThisPosterRPC", RpcTarget.All, posterID);
    }

    [PunRPC]
    void PosterShowHideChangeRPC () {
        Debug.Log ("poster shjow hid change");
        SetupAllPosters();
    }

    [PunRPC]
    void UpdateThisPosterRPC (string posterID) {
        SetupThisPoster(posterID);
    }

    void SetupThisPoster (string posterID) {
        FetchThisPoster(posterID);
    }

    /// <summary>
    /// Refreshing only hidden posters re-runs their Hide step, which re-reads the admin's
    /// showHiddenPosters preference.
    /// </summary>
    public void RefreshAllHiddenPosters () {
        for (int i=0; i<posterList.Count; i++) {
            if (posterList[i].myPosterData.hidden)
                posterList[i].Refresh();
        }
    }

    /// <summary>
    /// When posters are not shown, the container is deactivated and no poster data is downloaded.
    /// </summary>
    public void SetupAllPosters() {

        // check if posters are shown
        Managers.FirebaseManager.instance.spaceDataManager.GetPostersShown((state) =>
        {
            if (state)
            {
                posterContainer.gameObject.SetActive(true);
                FetchAllPosters();
            }
            else
            {
                posterContainer.gameObject.SetActive(false);
            }
        }, (error) =>
        {
            Debug.Log("Space data error: " + error);
        });
    }

    NetworkedPDFPosterScript editingThisPoster;
    public GameObject posterEditCanvas;
    public Toggle posterVisibleToggle;
    public TMP_InputField imageURLIF;
    public TMP_InputField pdfURLIF;
    public TMP_InputField externalURLIF;
    public TextMeshProUGUI editPanelTitle;

    public void EditThisPoster (NetworkedPDFPosterScript thisPosterScript) {
        editingThisPoster = thisPosterScript;
        // Change events are suppressed while the panel is filled; the toggle shows visibility, the
        // inverse of the hidden flag.
        posterVisibleToggle.SetIsOnWithoutNotify(!thisPosterScript.myPosterData.hidden);
        imageURLIF.SetTextWithoutNotify(thisPosterScript.myPosterData.iURL);
        pdfURLIF.SetTextWithoutNotify(thisPosterScript.myPosterData.pdfURL);
        externalURLIF.SetTextWithoutNotify(thisPosterScript.myPosterData.extURL);

        editPanelTitle.text = $"Poster {thisPosterScript.posterNum}";

        posterEditCanvas.SetActive(true);
    }

    /// <summary>
    /// The raw field text is stored without URL formatting, and the panel closes before the save
    /// result is known.
    /// </summary>
    public void PosterEditDone () {
        if (editingThisPoster == null)
            return;

        // save data
        editingThisPoster.myPosterData.iURL = imageURLIF.text;
        editingThisPoster.myPosterData.pdfURL = pdfURLIF.text;
        editingThisPoster.myPosterData.extURL = externalURLIF.text;
        editingThisPoster.myPosterData.hidden = !posterVisibleToggle.isOn;

        SetPosterDataOnDB (editingThisPoster.posterID, editingThisPoster.myPosterData);

        // close this panel
        posterEditCanvas.SetActive(false);
    }







    /// <summary>
    /// A null result leaves the posters unchanged; posters that share an ID all get the same data.
    /// </summary>
    public void FetchThisPoster (string posterID) {
        FirebaseManager.Instance.spaceDataManager.DownloadThisPosterData(posterID, (p) => {
            if (p == null) {
                GARRANEXDebug.Log("GOT NULL POSTER DATA");
                return;
            }


            for (int i=0; i<posterList.Count; i++) {
                if (posterList[i].posterID == posterID) {
                    posterList[i].myPosterData = p;
                    posterList[i].Refresh();
                }
            }
        }, (error) => {
            GARRANEXDebug.LogError("Poster data download error " + error);
        });
    }

    public void FetchAllPosters () {
        FirebaseManager.Instance.spaceDataManager.DownloadAllPosterData ((posters) => {
            fetchedPosters = null;
            fetchedPosters = posters;
            // A null download is replaced by an empty dictionary, so the lookups in
            // UpdateAllPosters need no null check.
            if (fetchedPosters == null) {
                // create a new one
                fetchedPosters = new Dictionary<string, PosterData>();
            }
            StartCoroutine(UpdateAllPosters());
        }, (error) => {
            GARRANEXDebug.LogError("Poster all download error " + error);
        });
    }

    /// <summary>
    /// Refreshes posters in list order with a half-second real-time pause after each, so the tenth
    /// poster starts about 4.5 seconds after the first; a poster with no entry keeps its previous
    /// data but is still refreshed.
    /// </summary>
    IEnumerator UpdateAllPosters () {
        for (int i=0; i<posterList.Count; i++) {
            
            if (fetchedPosters.ContainsKey(posterList[i].posterID)) {
                posterList[i].myPosterData = fetchedPosters[posterList[i].posterID];
            }
            posterList[i].Refresh();

            // wait half a second
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }

    /// <summary>
    /// The change is broadcast only after the write succeeds; a failed write is logged and not
    /// broadcast, though the local data already holds the edit.
    /// </summary>
    public void SetPosterDataOnDB (string id, PosterData data) {
        FirebaseManager.Instance.spaceDataManager.SetThisPosterData (id, data, () => {
            OnThisPosterChanged(id);
        }, (error) => {
            GARRANEXDebug.LogError("Failed to set poster data "  + error);
        });
    }
}
