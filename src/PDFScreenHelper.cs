/*
 * Keeps a shared PDF slide show in step across a Photon room, showing the same page on a main
 * screen and an optional small screen. Room custom properties carry the state: "isYT" blanks both
 * screens, "pdfURL" names the document to download, and "pdf" holds the zero-based page. Startup
 * reads the whole property set once after a short delay, and later changes arrive through
 * OnRoomPropertiesUpdate, which follows the same steps. Local page turns never touch the screens
 * directly; they only write the "pdf" property, and the screens change when that update arrives. A
 * page that arrives mid-download is held and shown once the new document has loaded.
 */
using System.Collections;
using Paroxe.PdfRenderer;
using Paroxe.PdfRenderer.Examples;
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PDFScreenHelper : MonoBehaviourPunCallbacks
{
    public static PDFScreenHelper instance;

    public PDFDocumentRenderToTextureExample mainScreen;
    public PDFDocumentRenderToTextureExample smallScreen;

    int currentPageNum;
    /// <summary>
    /// prevPageNum lets a page turn detect that clamping left the page unchanged, so nothing is
    /// sent.
    /// </summary>
    int prevPageNum;
    int totalPages;

    bool isYouTube;
    bool cancelDownload;
    /// <summary>
    /// While set, incoming page numbers are ignored until the next download clears it.
    /// </summary>
    bool PDFDownloadError;
    /// <summary>
    /// True from the start of a download until its coroutine ends; page numbers received meanwhile
    /// go to pageToShow.
    /// </summary>
    bool PDFDownloading;

    PDFWebRequest www;
    bool showPageAfterDownload;

    /// <summary>
    /// A property update that names the cached URL again starts no new download.
    /// </summary>
    string pdfURLCached = "";
    int pageToShow = -1;
    /// <summary>
    /// Reused for every property write and cleared first, so each write sends only the keys just
    /// added.
    /// </summary>
    Hashtable hash = new Hashtable();


    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        mainScreen = null;
        smallScreen = null;

        if (www != null)
            www.Dispose();
        www = null;
    }


    void Start()
    {
        StartCoroutine(InitWithDelay());
    }

    IEnumerator InitWithDelay()
    {
        // Real time, so the 0.1 s wait ignores time scale.
        yield return new WaitForSecondsRealtime(0.1f);

        currentPageNum = 0;
        prevPageNum = 0;
        totalPages = mainScreen.pageCount;

        UpdateSlideFromProperties();
    }


    void SetScreensToBlank()
    {
        mainScreen.ResetPDFScreen();
        if (smallScreen != null)
            smallScreen.ResetPDFScreen();
    }


    void UpdateSlideFromProperties()
    {
        var roomProps = PhotonNetwork.CurrentRoom.CustomProperties;

        if (roomProps.ContainsKey("isYT"))
            isYouTube = (bool)roomProps["isYT"];
        else
            isYouTube = false;

        if (isYouTube)
        {
            SetScreensToBlank();
            return;
        }

        if (roomProps.ContainsKey("pdfURL"))
        {
            var url = (string)roomProps["pdfURL"];
            if (!string.IsNullOrEmpty(url) && !pdfURLCached.Equals(url))
            {
                ToastManager.instance.ShowToast("Downloading new PDF");
                PDFDownloading = true;
                // Coroutines started by name can be stopped by name, so any earlier download and
                // its timer end before the new pair starts.
                StopCoroutine("DownloadFileFromWWW");
                StopCoroutine("KillDownloadWithDelay");
                StartCoroutine("DownloadFileFromWWW", url.Trim());
                StartCoroutine("KillDownloadWithDelay");
            }
            // Cached whether or not a download started, so the same URL arriving again is skipped.
            pdfURLCached = url;
        }

        if (roomProps.ContainsKey("pdf"))
        {
            var pageNum = (int)roomProps["pdf"];
            // During a download or after a failed one, the page is not applied to the old
            // document.
            if (!PDFDownloadError && !PDFDownloading)
            {
                currentPageNum = pageNum;
                prevPageNum = pageNum;
                mainScreen.SetPageNum(currentPageNum);
                if (smallScreen != null)
                    smallScreen.SetPageNum(currentPageNum);
            }

            // Example: a "pdf" of 4 arriving mid-download is stored as pageToShow 4 and applied by
            // ShowSlideAdhoc after loading.
            if (PDFDownloading)
            {
                showPageAfterDownload = true;
                pageToShow = pageNum;
            }
        }
    }


    void ShowSlideAdhoc()
    {
        // With 10 pages, a held 12 shows page 9 and -3 shows page 0.
        currentPageNum = Mathf.Clamp(pageToShow, 0, totalPages - 1);
        prevPageNum = currentPageNum;
        mainScreen.SetPageNum(currentPageNum);
        if (smallScreen != null)
            smallScreen.SetPageNum(currentPageNum);
    }


    public void Update()
    {
        // Arrow keys turn pages only while the screen view is shown and this client is presenting.
        if (!ScreenCamHelper.instance.isShown)
            return;

        if (ScreenControlsHelper.instance.isPresentingGO)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
                ShowPreviousSlide();

            if (Input.GetKeyDown(KeyCode.RightArrow))
                ShowNextSlide();
        }
    }


    public void ShowNextSlide()
    {
        if (isYouTube)
            return;

        // Example with 10 pages: from page 9 the increment gives 10, Min clamps it back to 9, it
        // equals prevPageNum and nothing is sent.
        prevPageNum = currentPageNum;
        currentPageNum++;
        currentPageNum = Mathf.Min(totalPages - 1, currentPageNum);

        if (prevPageNum != currentPageNum)
            ShowThisSlide(currentPageNum);
    }

    public void ShowPreviousSlide()
    {
        if (isYouTube)
            return;

        prevPageNum = currentPageNum;
        currentPageNum--;
        currentPageNum = Mathf.Max(currentPageNum, 0);

        if (prevPageNum != currentPageNum)
            ShowThisSlide(currentPageNum);
    }


    void ShowThisSlide(int num)
    {
        // The new page reaches the screens through OnRoomPropertiesUpdate, not here.
        if (!ScreenControlsHelper.instance.okToGo)
            return;

        hash.Clear();
        hash.Add("pdf", num);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
    }


    public void EditPDFClicked()
    {
        if (WebPDFHelper.instance)
        {
            ToastManager.instance.showToast("Will show change UI");
        }
    }


    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        // A change set holds only keys that changed, so a missing "isYT" falls back to the room's
        // stored value before defaulting to false.
        if (propertiesThatChanged.ContainsKey("isYT"))
            isYouTube = (bool)propertiesThatChanged["isYT"];
        else if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("isYT"))
            isYouTube = (bool)PhotonNetwork.CurrentRoom.CustomProperties["isYT"];
        else
            isYouTube = false;

        if (isYouTube)
        {
            SetScreensToBlank();
            return;
        }

        if (propertiesThatChanged.ContainsKey("pdfURL"))
        {
            var url = (string)propertiesThatChanged["pdfURL"];
            if (!string.IsNullOrEmpty(url) && !pdfURLCached.Equals(url))
            {
                ToastManager.instance.ShowToast("Downloading new PDF");
                PDFDownloading = true;
                StopCoroutine("DownloadFileFromWWW");
                StopCoroutine("KillDownloadWithDelay");
                StartCoroutine("DownloadFileFromWWW", url.Trim());
                StartCoroutine("KillDownloadWithDelay");
            }
            pdfURLCached = url;
        }

        if (propertiesThatChanged.ContainsKey("pdf"))
        {
            var pageNum = (int)propertiesThatChanged["pdf"];
            if (!PDFDownloadError && !PDFDownloading)
            {
                currentPageNum = pageNum;
                prevPageNum = pageNum;
                mainScreen.SetPageNum(currentPageNum);
                if (smallScreen != null)
                    smallScreen.SetPageNum(currentPageNum);
            }

            if (PDFDownloading)
            {
                showPageAfterDownload = true;
                pageToShow = pageNum;
            }
        }
    }


    public void SetPDFLink(string thisURL)
    {
        // Caching first means this client's own property update finds the URL cached and does not
        // download it; "isYT" false is sent with it so clients leave the blank screen.
        pdfURLCached = thisURL;

        hash.Clear();
        hash.Add("isYT", false);
        hash.Add("pdfURL", thisURL);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
    }


    public void ChangePDF(PDFDocument doc)
    {
        mainScreen.LoadThisPDFDocument(doc);
        if (smallScreen != null)
            smallScreen.LoadThisPDFDocument(doc);

        currentPageNum = 0;
        prevPageNum = 0;
        // The page count always comes from the main screen.
        totalPages = mainScreen.pageCount;
    }

    void ChangePDF(byte[] doc)
    {
        mainScreen.LoadThisPDFDocument(doc);
        if (smallScreen != null)
            smallScreen.LoadThisPDFDocument(doc);

        currentPageNum = 0;
        prevPageNum = 0;
        totalPages = mainScreen.pageCount;
    }


    IEnumerator DownloadFileFromWWW(string thisURL)
    {
        // Clearing both flags here keeps an earlier failure or a leftover timer flag from
        // affecting this download.
        cancelDownload = false;
        PDFDownloadError = false;

        if (www != null)
            www.Dispose();
        www = new PDFWebRequest(thisURL);
        www.SendWebRequest();

        // Polls once per frame until the request finishes or KillDownloadWithDelay sets
        // cancelDownload.
        while (!www.isDone && !cancelDownload)
            yield return null;

        // Success loads the bytes and shows any held page; an error or a timeout shows a toast and
        // sets PDFDownloadError.
        if (string.IsNullOrEmpty(www.error) && www.isDone && !cancelDownload)
        {
            ChangePDF(www.bytes);
            if (showPageAfterDownload)
            {
                ShowSlideAdhoc();
                showPageAfterDownload = false;
            }
        }
        else if (!string.IsNullOrEmpty(www.error) && !cancelDownload)
        {
            ToastManager.instance.showToast("Error loading remote PDF");
            PDFDownloadError = true;
        }
        else if (cancelDownload)
        {
            ToastManager.instance.showToast("Remote PDF load timed out");
            PDFDownloadError = true;
        }

        PDFDownloading = false;
        www.Dispose();
        www = null;
    }

    IEnumerator KillDownloadWithDelay()
    {
        // After a successful download this timer keeps running; its flag is reset when the next
        // download starts.
        yield return new WaitForSecondsRealtime(60f);

        cancelDownload = true;
    }
}
