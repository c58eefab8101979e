using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Managers;
using CodeStage.AntiCheat.Storage;
using UnityEngine.UI;
using TMPro;
using Serializables;
using Paroxe.PdfRenderer;

public class NetworkedPDFPosterScript : MonoBehaviour
{
    [HideInInspector] public PosterData myPosterData;

    [Header("Message When Close")]
    [TextArea(2, 3)]
    [Tooltip("Leave blank if you don't want a message to show")]
    public string messageText = "Press C to take a closer look\n and H to hide your avatar.";

    [Header("Important")]
    [Tooltip("Used to generate poster ID")]
    public int posterNum;

    [Header("poster ID")]
    public string posterID;

    [Header("--------------------------------------------x--------------------------------------")]
    [Header("DO NOT EDIT BELOW THIS LINE")]
    public GameObject posterImageGO;
    public TextMeshPro posterNumberText;
    public GameObject PDFButton;
    public GameObject editButton;
    public GameObject linkButton;
    public GameObject defaultSprite;
    public SpriteRenderer sR;
    public GameObject loadingText;
    float refW = 711.0f;
    float refH = 533.0f;

    // the structure
    [Header("structure")]
    public Renderer backPanel;
    public Renderer stand;
    public Renderer standBase;
    public Renderer posterNumBack;

    public List<Collider> CollidersToToggle = new List<Collider>();

    public float refSpriteXScale;
    public float refSpriteYScale;

    private float origImageW;
    private float origImageH;

    public static bool viewingTipsShown = false;
    private bool showingDefaultImage = true;
    public SpriteRenderer thisSpriteRenderer;
    public PosterClickNavObject myClickNav;

    void Awake() {
        posterNumberText.text = posterNum.ToString();

        gameObject.SetActive(false);
        loadingText.SetActive (false);
    }

    void Start() {
    }

    public void Refresh() {
        gameObject.SetActive (true);

        if (myPosterData.hidden) {
            Hide();
            return;
        }

        if (!string.IsNullOrEmpty(myPosterData.iURL)) {
            if (currentIURL != FormatImageURL(myPosterData.iURL))
                StartCoroutine(DownloadPosterImage());
        }
        else {
            posterImageGO.SetActive(false);
            defaultSprite.SetActive(true);
            loadingText.SetActive(false);
            showingDefaultImage = true;
        }

        StartCoroutine(ShowDefaultMenu());
        Unhide();
    }

    public void ExternalLinkClicked() {
        if (!string.IsNullOrEmpty(myPosterData.extURL)) {
            string linkURL = myPosterData.extURL;
            if (!linkURL.StartsWith("http://") && !linkURL.StartsWith("https://"))
                linkURL = "http://" + linkURL;
            Application.OpenURL(linkURL);
        }
    }

    public void ShowPDFClicked() {
        myPosterData.pdfURL = FormatPDFURL(myPosterData.pdfURL);
        if (!string.IsNullOrEmpty(myPosterData.pdfURL)) StartCoroutine(ShowPDF());
    }

    private void ShowViewingTips() {
        if (!viewingTipsShown) {
            viewingTipsShown = true;
            if (!String.IsNullOrEmpty(messageText))
                ToastManager.instance.showToast(messageText);
        }
    }

    private IEnumerator DownloadPosterImage() {
        posterImageGO.SetActive(false);
        defaultSprite.SetActive(true);
        loadingText.SetActive (true);
        showingDefaultImage = true;
        currentIURL = null;
        
        myPosterData.iURL = FormatImageURL(myPosterData.iURL);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(myPosterData.iURL)) {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError) {
                posterImageGO.SetActive(false);
                defaultSprite.SetActive(true);
                showingDefaultImage = true;
                loadingText.SetActive (false);

                Debug.Log("ERROR GETTING IMAGE " + www.error);
                Debug.Log("this URL " + myPosterData.iURL);
            }
            else {
                Texture2D tex = ((DownloadHandlerTexture)www.downloadHandler).texture;
                origImageW = tex.width;
                origImageH = tex.height;

                // apply visible area scale
                float newImageW; float newImageH;
                float origAspect = origImageW / origImageH;
                if (origAspect >= refW / refH) { // user larger wider than allowed
                    newImageW = refW;
                    newImageH = refW / origAspect; // match width
                }
                else { // user taller than allowed
                    newImageH = refH;
                    newImageW = refH * origAspect; // match height
                }

                // create the sprite from the image
                sR.sprite = Sprite.Create(tex, new Rect(0f, 0f, origImageW, origImageH), new Vector2(0.5f, 0.5f));
                // activate is beforehand
                posterImageGO.SetActive(true);
                defaultSprite.SetActive(false);

                posterImageGO.transform.localScale = new Vector3(refSpriteXScale * newImageW / origImageW, refSpriteYScale * newImageH / origImageH, 1);

                showingDefaultImage = false;
                loadingText.SetActive (false);
                currentIURL = myPosterData.iURL;
            }
        }
    }

    private string FormatImageURL(string thisURL) {
        if (thisURL.StartsWith("https://drive.google.com/")) {
            if (thisURL.StartsWith("https://drive.google.com/file/d/") ) {
                int dIndex = thisURL.IndexOf("d/");
                string fileID = thisURL.Substring(dIndex+2, thisURL.Length-2 - dIndex);
                // remove any more trailing /...
                if (fileID.Contains("/")) {
                    int lastSlash = fileID.IndexOf("/");
                    fileID = fileID.Substring(0,lastSlash);
                }

                return $"https://drive.google.com/uc?export=download&id={fileID}";
            }
            else if (thisURL.StartsWith("https://drive.google.com/uc?export=download&"))
            {
                return thisURL;
            }
            else {
                return thisURL;
            }    
        }
        else {
            return thisURL;
        }
    }

    private string FormatPDFURL (string thisURL) {
        if (string.IsNullOrEmpty(thisURL))
            return null;
        else if (thisURL.EndsWith(".pdf")) {
            return thisURL;
        }
        else if (thisURL.StartsWith("https://drive.google.com/")) {
            if (thisURL.StartsWith("https://drive.google.com/file/d/") ) {
                int dIndex = thisURL.IndexOf("d/");
                string fileID = thisURL.Substring(dIndex+2, thisURL.Length-2 - dIndex);
                // remove any more trailing /...
                if (fileID.Contains("/")) {
                    int lastSlash = fileID.IndexOf("/");
                    fileID = fileID.Substring(0,lastSlash);
                }

                return $"https://drive.google.com/uc?export=download&id={fileID}";
            }
            else if (thisURL.StartsWith("https://drive.google.com/uc?export=download&"))
            {
                return thisURL;
            }
            else {
                return null;
            }    
        }
        else if (thisURL.StartsWith("https://docs.google.com/presentation/d/"))
        {
            // fixing format
            int dIndex = thisURL.IndexOf("d/");
            string presentationID = thisURL.Substring(dIndex + 2, thisURL.Length - 2 - dIndex);
            // remove any more trailing /...
            if (presentationID.Contains("/"))
            {
                int lastSlash = presentationID.IndexOf("/");
                presentationID = presentationID.Substring(0, lastSlash);
            }

            return $"https://docs.google.com/presentation/d/{presentationID}/export/pdf";
        }
        else {
            return null;
        }
    }

    private IEnumerator ShowDefaultMenu () {
        // need to wait for previous to get set to false
        yield return new WaitForEndOfFrame();

        PDFButton.SetActive(true);
        editButton.SetActive(false);
        linkButton.SetActive(true);
        // if PDF does not have a valid URL
        if (String.IsNullOrEmpty(myPosterData.pdfURL) || FormatPDFURL(myPosterData.pdfURL) == null)
            PDFButton.SetActive(false);

        if (String.IsNullOrEmpty(myPosterData.extURL))
            linkButton.SetActive(false);

        if (FirebaseManager.instance.userInfoManager.isUserAdmin() ) //has admin
            editButton.SetActive(true);
    }

    private IEnumerator ShowPDF () {
        // wait a frame
        yield return new WaitForEndOfFrame();
        FullscreenPDFHelperScript.instance.ShowThisPDFURL(myPosterData.pdfURL);
    }

    private void OnTriggerEnter(Collider other) {
            ShowViewingTips();
            // enable colliders to enable closer looks
            foreach (Collider c in CollidersToToggle) {
                c.enabled = true;
            }
        ToolTipHelper.instance.HideWithDelay();

        if (myClickNav) myClickNav.doYourThing = false;
    }

    // when exiting the poster
    private void OnTriggerExit(Collider other) {
            foreach (Collider c in CollidersToToggle) {
                c.enabled = false;
            }

            PlayerAnimationManager.instance.SwitchToThirdPerson();
        if (myClickNav) myClickNav.doYourThing = true;
    }

    public void EditPDFPosterClicked () {
        NetworkedPosterHelper.instance.EditThisPoster(this);
    }

    private void Hide() {
        isTranslucent = false;
        if (FirebaseManager.instance.userInfoManager.isUserAdmin()) {
            if (ObscuredPrefs.GetBool ("showHiddenPosters", true)){
                isTranslucent = true;
                stand.material = NetworkedPosterHelper.instance.transMaterial;
                standBase.material = NetworkedPosterHelper.instance.transMaterial;
                backPanel.material = NetworkedPosterHelper.instance.transMaterial;
                posterNumBack.material = NetworkedPosterHelper.instance.transMaterial;

                PDFButton.SetActive (false);
                linkButton.SetActive (false);
                // hide actual image
                if (showingDefaultImage) {
                    defaultSprite.SetActive (false);
                }
                else {
                    posterImageGO.SetActive(false);
                }
            }
            else {
                // hide fully
                gameObject.SetActive (false);
            }
        }
        else {
            // hide fully
            gameObject.SetActive (false);
        }
    }

    private bool isTranslucent;
    private void Unhide () {
        if (isTranslucent) {
            stand.material = NetworkedPosterHelper.instance.standMat;
            standBase.material = NetworkedPosterHelper.instance.standMat;
            backPanel.material = NetworkedPosterHelper.instance.whiteMat;
            posterNumBack.material = NetworkedPosterHelper.instance.whiteMat;

            isTranslucent = false;

            if (showingDefaultImage) {
                defaultSprite.SetActive(true);
            }
            else  {
                posterImageGO.SetActive(true);
            }
            StartCoroutine(ShowDefaultMenu());

        }
        else {
            gameObject.SetActive (true);
        }
    }


    string currentIURL;
}
