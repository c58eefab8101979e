/*
 * Shows PDFs from the web or from Resources in a full-screen viewer and can save the loaded bytes
 * to a chosen file. Opening activates the canvas and sets AppManager.isTyping and mouseBusy.
 * Hiding, whether asked for or after a failed or cancelled load, clears them at the end of that
 * frame. The viewer events are hooked in Start and unhooked in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Paroxe.PdfRenderer;
using TMPro;
using Crosstales.FB;

public class FullscreenPDFHelperScript : MonoBehaviour
{
    public static FullscreenPDFHelperScript instance;

    public PDFViewer m_Viewer;
    public GameObject pdfCanvas;
    string currentPDFPathInResources;

    TextAsset pdfAsset;

    private void Awake() {
        instance = this;
    }


    // Start is called before the first frame update
    void Start()
    {
        if (m_Viewer != null){
            m_Viewer.OnDocumentLoadFailed += new PDFViewer.LoadFailEventHandler(OnPDFLoadFail);
            m_Viewer.OnDownloadCancelled += new PDFViewer.CancelEventHandler(OnDownloadCancel);
        }
    }

    private void OnDestroy()
    {
        if (m_Viewer != null)
        {
            // Removing a new delegate works because delegates for the same instance method compare
            // equal.
            m_Viewer.OnDocumentLoadFailed -= new PDFViewer.LoadFailEventHandler(OnPDFLoadFail);
            m_Viewer.OnDownloadCancelled -= new PDFViewer.CancelEventHandler(OnDownloadCancel);
        }
        instance = null;
    }


    void OnPDFLoadFail(PDFViewer sender){
        HidePDFViewer();
    }

    void OnDownloadCancel(PDFViewer sender){
        HidePDFViewer();
    }

    public void ShowThisPDFURL(string pdfURL){
        pdfCanvas.SetActive(true);
        m_Viewer.PageFitting = PDFViewer.PageFittingType.ViewerWidth;
       
        m_Viewer.LoadDocumentFromWeb(pdfURL, 0);
        AppManager.isTyping = true;
        AppManager.mouseBusy = true;
    }

    public void ShowThisPDFResources(string pdfPathInResources){
        pdfCanvas.SetActive(true);
        m_Viewer.PageFitting = PDFViewer.PageFittingType.ViewerWidth;
        m_Viewer.LoadDocumentFromResources(null, pdfPathInResources, 0);
        currentPDFPathInResources = pdfPathInResources;
        AppManager.isTyping = true;
        AppManager.mouseBusy = true;
    }

    public void HidePDFViewer(){
        StartCoroutine(HideWithDelay());
    }
    
    /// <summary>
    /// Resources.Load takes a path without extension, so '.bytes' and a leading './' are stripped;
    /// e.g. './docs/a.pdf.bytes' becomes 'docs/a.pdf'. A missing or empty asset gives null.
    /// </summary>
    private byte[] LoadAssetBytesFromResources(string path){
        GARRANEXDebug.Log("Loading asset bytes for download");

        string adjPath = path.Replace(".bytes", "");

        // erase './' from the path
        if (adjPath.StartsWith("./"))
        {
            adjPath = adjPath.Substring(2);
        }

        pdfAsset = Resources.Load(adjPath, typeof(TextAsset)) as TextAsset;

        if(pdfAsset != null && pdfAsset.bytes != null && pdfAsset.bytes.Length > 0)
        {
            return pdfAsset.bytes;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Opens an async save dialog whose callback, OnSavePath, receives the chosen path or an empty
    /// one when cancelled.
    /// </summary>
    public void SaveCurrentPDFToDesktop()
    {
        AppManager.isTyping = true;
            FileBrowser.Instance.SaveFileAsync(OnSavePath, "savedPDF", "pdf");
    }

    public void OnSavePath(string thisPath){
        AppManager.isTyping = false;
        if (string.IsNullOrEmpty(thisPath))
        {
           ToastManager.instance.showToast("Save cancelled");
            return;
        }

        // Writes the viewer's loaded bytes, overwriting any file already at the path.
        File.WriteAllBytes(thisPath, m_Viewer.DataBuffer);
        ToastManager.instance.showToast("Saved PDF!");
    }

    IEnumerator HideWithDelay(){
        yield return new WaitForEndOfFrame();
        pdfCanvas.SetActive(false);
        AppManager.isTyping = false;
        AppManager.mouseBusy = false;
    }

    /// <summary>
    /// Switches from the width fitting set on open to whole-page fitting.
    /// </summary>
    public void ZoomToFit(){
        m_Viewer.PageFitting = PDFViewer.PageFittingType.WholePage;
    }

    /// <summary>
    /// Focus on the search field sets isTyping, and leaving the field clears it.
    /// </summary>
    public void OnSearchIFSelect(){
        AppManager.isTyping = true;
    }

    public void OnSearchIFDeselect(){
        AppManager.isTyping = false;
    }
}
