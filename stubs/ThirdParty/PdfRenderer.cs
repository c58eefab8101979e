// Stand-in for the Paroxe PDF Renderer asset (Paroxe.PdfRenderer): documents really open from their bytes
// with PdfPig (validity and page count), downloads really happen (through UnityWebRequest), and nothing is drawn.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        readonly int pageCount;
        public byte[] DocumentBuffer { get; }
        public bool IsValid { get; }

        public PDFDocument(byte[] buffer)
        {
            DocumentBuffer = buffer;
            try
            {
                using (var doc = UglyToad.PdfPig.PdfDocument.Open(buffer)) pageCount = doc.NumberOfPages;
                IsValid = true;
            }
            catch (Exception) { }
        }

        public int GetPageCount() => pageCount;
    }

    /// <summary>A download by HTTP GET, made through UnityWebRequest.</summary>
    public class PDFWebRequest : IDisposable
    {
        readonly UnityWebRequest request;
        UnityWebRequestAsyncOperation operation;
        public bool isDone => operation != null && operation.isDone;
        public string error => request.error;
        public byte[] bytes => request.downloadHandler.data;

        public PDFWebRequest(string url) { request = new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        public void SendWebRequest() => operation = request.SendWebRequest();
        public void Dispose() => request.Dispose();
    }

    /// <summary>The document viewer: loads from the web or from Resources and raises its events; draws nothing.</summary>
    public class PDFViewer : MonoBehaviour
    {
        public enum PageFittingType { ViewerWidth, WholePage }
        public delegate void LoadedEventHandler(PDFViewer sender, PDFDocument document);
        public delegate void LoadFailEventHandler(PDFViewer sender);
        public delegate void CancelEventHandler(PDFViewer sender);

        public event LoadedEventHandler OnDocumentLoaded;
        public event LoadFailEventHandler OnDocumentLoadFailed;
        public event CancelEventHandler OnDownloadCancelled;

        public PageFittingType PageFitting { get; set; }
        public PDFDocument Document { get; private set; }
        public byte[] DataBuffer => Document?.DocumentBuffer;
        PDFWebRequest download;

        public void LoadDocumentFromWeb(string url, int pageIndex = 0)
        {
            download?.Dispose();
            download = new PDFWebRequest(url);
            download.SendWebRequest();
            StartCoroutine(Download(download));
        }

        IEnumerator Download(PDFWebRequest request)
        {
            while (!request.isDone) yield return null;
            download = null;
            request.Dispose();
            if (string.IsNullOrEmpty(request.error)) Load(request.bytes);
            else OnDocumentLoadFailed?.Invoke(this);
        }

        public void LoadDocumentFromResources(string folder, string fileName, int pageIndex = 0)
        {
            string path = (string.IsNullOrEmpty(folder) ? "" : folder.TrimEnd('/') + "/") + fileName;
            if (path.EndsWith(".bytes")) path = path.Substring(0, path.Length - 6);
            var asset = Resources.Load<TextAsset>(path);
            Load(asset != null ? asset.bytes : null);
        }

        void Load(byte[] bytes)
        {
            var doc = bytes == null ? null : new PDFDocument(bytes);
            if (doc == null || !doc.IsValid)
            {
                OnDocumentLoadFailed?.Invoke(this);
                return;
            }
            Document = doc;
            OnDocumentLoaded?.Invoke(this, doc);
        }

        void OnDisable()
        {
            if (download == null) return;
            download.Dispose();
            download = null;
            OnDownloadCancelled?.Invoke(this);
        }
    }
}

namespace Paroxe.PdfRenderer.Examples
{
    /// <summary>
    /// The example that shows one page of a document on a screen's texture, with the project's additions:
    /// it keeps the document and the page shown (-1 for a blank screen), clamped to the document's pages.
    /// </summary>
    public class PDFDocumentRenderToTextureExample : MonoBehaviour
    {
        public PDFDocument document;
        public int currentPage = -1;
        public int pageCount => document != null ? document.GetPageCount() : 0;

        public void ResetPDFScreen() => currentPage = -1;
        public void SetPageNum(int page) => currentPage = pageCount > 0 ? Mathf.Clamp(page, 0, pageCount - 1) : -1;

        public void LoadThisPDFDocument(PDFDocument doc)
        {
            document = doc;
            SetPageNum(0);
        }

        public void LoadThisPDFDocument(byte[] bytes) => LoadThisPDFDocument(new PDFDocument(bytes));
    }
}
