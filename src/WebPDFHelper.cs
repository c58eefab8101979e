/*
 * Drives a panel where an admin, or anyone when onlyAdmin is off, enters a link, previews it and
 * hands it to a shared screen. PDFGoClicked trims and validates the input. CheckURL accepts direct
 * .pdf, Google Drive, Google Docs and YouTube links and sets isYouTube for the last kind.
 * FormatURL turns Drive file pages and Slides pages into direct download or PDF export addresses.
 * PDFs load into the viewer, whose load events Show subscribes and Hide unsubscribes, while
 * YouTube links play in the preview player. ConfirmClicked passes confirmedURL to
 * YouTubeScreenHelper or PDFScreenHelper and closes the panel.
 */
using Paroxe.PdfRenderer;
using UnityEngine;
using TMPro;
using System;
using Unity.RemoteConfig;
using UnityEngine.Video;
using UnityEngine.UI;

public class WebPDFHelper : MonoBehaviour
{
    public static WebPDFHelper instance;
    public PDFViewer myPDFViewer;
    public TMP_InputField urlIF;
    public GameObject confirmButton;
    /// <summary>
    /// 7 × 1024 × 1024 bytes; OnSuccessfulPDF rejects buffers of this size or larger.
    /// </summary>
    private int maxPDFByteSize = 7340032; //7MB
    public GameObject WebPDFCanvas;
    public YoutubePlayer previewYouTubeScript;
    public bool onlyAdmin = true;

    private Uri uriResult;
    private string absoluteURI;

    private PDFDocument currentDocument;
    private string confirmedURL;
    /// <summary>
    /// Set by CheckURL as a side effect, cleared at the start of every PDFGoClicked, and read again
    /// by ConfirmClicked to pick the target screen.
    /// </summary>
    private bool isYouTube;
    private bool okToGo;

    //google slides
    string gSlidesExportURL = "https://docs.google.com/presentation/d/PRESENTATION_ID/export/pdf";

    //google drive
    string gDriveURL = "https://drive.google.com/uc?export=download&id=DRIVE_FILE_ID";

    public RawImage videoPlayerRawImage;
    public RenderTexture targetRenderTextureRef;


    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        targetRenderTextureRef.Release();
        targetRenderTextureRef = null;
        videoPlayerRawImage = null;
        currentDocument = null;
        previewYouTubeScript = null;
        WebPDFCanvas = null;
        myPDFViewer = null;
        urlIF = null;
        confirmButton = null;
        uriResult = null;
    }

    void Start()
    {
        myPDFViewer.gameObject.SetActive(false);
        confirmButton.SetActive(false);
    }

    public void Show()
    {
        // Access is recomputed on every call: with onlyAdmin set, the panel opens only when
        // userInfoManager.isUserAdmin() returns true.
        okToGo = false;
        if (onlyAdmin)
        {
            if (Managers.FirebaseManager.instance.userInfoManager.isUserAdmin())
            {
                okToGo = true;
            }
        }
        else
        {
            okToGo = true;
        }

        if (!okToGo)
            return;

        if (PTTScript.instance)
        {
            PTTScript.instance.Mute();
        }

        urlIF.SetTextWithoutNotify("");
        WebPDFCanvas.SetActive(true);
        previewYouTubeScript.gameObject.SetActive(true);
        myPDFViewer.gameObject.SetActive(false);
        confirmButton.SetActive(false);
        // Fits the video image to its parent's rect while keeping the texture's aspect ratio; it
        // stays hidden until a video is played.
        videoPlayerRawImage.SizeToParent();
        videoPlayerRawImage.gameObject.SetActive(false);

        AppManager.isTyping = true;
        AppManager.mouseBusy = true;

        // Handlers are added on each Show and removed in Hide, so load results are handled only
        // while the panel is open.
        myPDFViewer.OnDocumentLoaded += OnSuccessfulPDF;
        myPDFViewer.OnDocumentLoadFailed += OnFailedPDF;
    }

    public void Hide()
    {
        WebPDFCanvas.SetActive(false);
        previewYouTubeScript.Stop();
        previewYouTubeScript.gameObject.SetActive(false);

        AppManager.isTyping = false;
        AppManager.mouseBusy = false;

        myPDFViewer.OnDocumentLoaded -= OnSuccessfulPDF;
        myPDFViewer.OnDocumentLoadFailed -= OnFailedPDF;
    }

    public void OnVideoStartedCallback()
    {
        confirmButton.SetActive(true);
    }

    void OnSuccessfulPDF(PDFViewer sender, PDFDocument document)
    {
        currentDocument = document;

        // Only a buffer under the limit shows the viewer and unlocks the confirm button; a larger
        // one leaves currentDocument set but hides both.
        if (document.DocumentBuffer.Length < maxPDFByteSize)
        {
            myPDFViewer.gameObject.SetActive(true);
            confirmButton.SetActive(true);
            return;
        }

        ToastManager.instance.showToast("Please select a PDF under 7 MB in size");
        myPDFViewer.gameObject.SetActive(false);
        confirmButton.SetActive(false);
    }

    void OnFailedPDF(PDFViewer sender)
    {
        // With confirmedURL cleared, ConfirmClicked does nothing after a failed load.
        confirmedURL = null;
        confirmButton.SetActive(false);
        myPDFViewer.gameObject.SetActive(false);
        ToastManager.instance.showToast("Error loading PDF");
    }

    /// <summary>
    /// Every attempt first hides and stops the previous preview, so a rejected input leaves no
    /// stale preview or enabled confirm button.
    /// </summary>
    public void PDFGoClicked()
    {
        //reset
        confirmButton.SetActive(false);
        myPDFViewer.gameObject.SetActive(false);
        previewYouTubeScript.Stop();
        videoPlayerRawImage.gameObject.SetActive(false);
        isYouTube = false;

        string inputString = urlIF.text.Trim();

        if (string.IsNullOrEmpty(inputString))
            return;

        uriResult = null;

        // Only absolute http or https addresses count as valid; TryCreate leaves uriResult null
        // when parsing fails, which the next check catches.
        bool isValidURL = Uri.TryCreate(inputString, UriKind.Absolute, out uriResult) &&
                          (uriResult.Scheme == Uri.UriSchemeHttp ||
                            uriResult.Scheme == Uri.UriSchemeHttps);

        if (uriResult == null)
            return;

        absoluteURI = uriResult.AbsoluteUri;

        if (isValidURL && !string.IsNullOrEmpty(absoluteURI))
        {
            // CheckURL has to run before FormatURL and before isYouTube is read, since it is what
            // sets that flag.
            if (CheckURL(absoluteURI))
            {
                string cleanURL = FormatURL(absoluteURI);

                if (string.IsNullOrEmpty(cleanURL))
                {
                    ToastManager.instance.showToast("Enter a valid URL...");
                    return;
                }

                // Stored before the PDF starts loading so ConfirmClicked can use it once
                // OnSuccessfulPDF enables the button; for YouTube the button waits for
                // OnVideoStartedCallback.
                confirmedURL = cleanURL;

                if (isYouTube)
                {
                    previewYouTubeScript.Play(cleanURL);
                    videoPlayerRawImage.gameObject.SetActive(true);
                }
                else
                {
                    myPDFViewer.gameObject.SetActive(true);
                    myPDFViewer.LoadDocumentFromWeb(cleanURL);
                }
            }
            else
            {
                ToastManager.instance.showToast("Enter a valid URL.");
            }
        }
        else
        {
            ToastManager.instance.showToast("Enter a vaid URL");
        }

    }

    private bool CheckURL(string thisURL)
    {
        // Matching is case-sensitive and against the whole absolute URI, so a link ending in .PDF
        // or followed by a query string is not accepted by this test.
        if (thisURL.EndsWith(".pdf"))
        {
            return true;
        }

        if (thisURL.StartsWith("https://drive.google.com/"))
        {
            return true;
        }

        if (thisURL.StartsWith("https://docs.google.com/"))
        {
            return true;
        }

        if (thisURL.StartsWith("https://www.youtube.com/watch?"))
        {
            isYouTube = true;
            return true;
        }

        if (thisURL.StartsWith("https://youtu.be/"))
        {
            isYouTube = true;
            return true;
        }


        return false;
    }

    private string FormatURL(string thisURL)
    {
        //regular pdf links
        if (thisURL.EndsWith(".pdf"))
        {
            return thisURL;
        }

        if (thisURL.StartsWith("https://drive.google.com/"))
        {
            if (thisURL.StartsWith("https://drive.google.com/file/d/"))
            {
                // Takes the text after the first "d/" and cuts it at the next slash, e.g.
                // .../file/d/abc/view yields abc, which goes into the direct download address.
                int dIndex = thisURL.IndexOf("d/");
                string fileID = thisURL.Substring(dIndex + 2, (thisURL.Length - 2) - dIndex);

                if (fileID.Contains("/"))
                {
                    int removeIndex = fileID.IndexOf("/");
                    fileID = fileID.Substring(0, removeIndex);
                }

                return "https://drive.google.com/uc?export=download&id=" + fileID;
            }

            if (thisURL.StartsWith("https://drive.google.com/uc?export=download&"))
            {
                return thisURL;
            }
        }

        // Same ID extraction for Slides: .../presentation/d/abc/edit yields abc, which is turned
        // into that presentation's PDF export address.
        if (thisURL.StartsWith("https://docs.google.com/presentation/d/"))
        {
            int dIndex = thisURL.IndexOf("d/");
            string presentationID = thisURL.Substring(dIndex + 2, (thisURL.Length - 2) - dIndex);

            if (presentationID.Contains("/"))
            {
                int removeIndex = presentationID.IndexOf("/");
                presentationID = presentationID.Substring(0, removeIndex);
            }

            return "https://docs.google.com/presentation/d/" + presentationID + "/export/pdf";

        }

        if (thisURL.StartsWith("https://www.youtube.com/watch?"))
        {
            // A bare YouTube prefix with nothing after it falls through to null, which
            // PDFGoClicked reports as an invalid URL.
            if (!thisURL.Equals("https://www.youtube.com/watch?"))
                return thisURL;
        }

        if (thisURL.StartsWith("https://youtu.be/"))
        {
            if (!thisURL.Equals("https://youtu.be/"))
                return thisURL;
        }

        // Drive links that are neither file pages nor direct downloads, and Docs links other than
        // presentations, pass CheckURL but are rejected here.
        return null;
    }

    public void ConfirmClicked()
    {
        if (string.IsNullOrEmpty(confirmedURL))
            return;

        if (isYouTube)
        {
            // The video link is published through room properties by SetVideoLink; a PDF gets both
            // its link and the already loaded document handed to PDFScreenHelper.
            YouTubeScreenHelper.instance.SetVideoLink(confirmedURL);
        }
        else
        {
            PDFScreenHelper.instance.SetPDFLink(confirmedURL);
            PDFScreenHelper.instance.ChangePDF(currentDocument);
        }

        Hide();
    }


}
