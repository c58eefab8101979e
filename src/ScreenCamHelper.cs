/*
 * Lets the player double-click an object to view it through a dedicated orthographic camera, with
 * scroll zoom, hold-space push-to-talk and Escape to return. Show and Hide swap the player and
 * screen cameras, hide and later restore the scene's active canvases, and save and restore player
 * input, the shared mouse flag and the third-person zoom step, so they must run in pairs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ScreenCamHelper : MonoBehaviour
{
    public static ScreenCamHelper instance;
    
    public GameObject screenCamObj;
    public Camera screenCamera;
    public GameObject screenCamCanvasObj;
    public TextMeshProUGUI helpText;
    [TextArea]
    public string generalText, presenterText;

    Canvas[] canvasArray;
    GameObject playerCamObj;

    /// <summary>
    /// Seconds allowed between two mouse releases for them to count as a double-click.
    /// </summary>
    float threshold = 0.3f;
    bool checkDoubleClick = false;
    float doubleClickStart;
    float t;

    float defaultCamSize;
    float minCamSize;
    float zoomSpeed = 0.1f; // Adjust this to change the zoom speed

    public bool isShown;
    float prevCamControllerZoomParam;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
        screenCamObj = null;
        screenCamCanvasObj = null;
        canvasArray = null;
        playerCamObj = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The inspector size is the widest zoom; the narrowest is half of it rounded down, but not
        // below 0.1. Example: size 5 gives 2, and size 0.15 gives 0.1.
        defaultCamSize = screenCamera.orthographicSize;
        minCamSize = Mathf.Max(0.1f, Mathf.Floor(defaultCamSize * 0.5f));
        
        playerCamObj = EnvSceneReferences.instance.playerCam.gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if (isShown)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                HideScreenCam();

            float scroll = Input.GetAxis("Mouse ScrollWheel");
            Debug.Log($"Moue scroll {scroll} : {Input.mouseScrollDelta.y}");

            // Scrolling up enlarges the orthographic size, zooming out, until the default size is
            // reached.
            screenCamera.orthographicSize = Mathf.Clamp(screenCamera.orthographicSize + (Input.mouseScrollDelta.y * zoomSpeed), minCamSize, defaultCamSize);
            
            // Holding space unmutes, and releasing it mutes again.
            if (Input.GetKeyDown(KeyCode.Space))
                UnmuteFromScreenCam();
            
            if (Input.GetKeyUp(KeyCode.Space))
                MuteFromScreenCam();
            
            return;
        }
        // A pending first click becomes a single click once more than threshold seconds pass
        // without a second release.
        if (!checkDoubleClick)
            return;
        t+=Time.deltaTime;
        if (t>threshold)
        {
            checkDoubleClick = false;
            OnSingleClick();
        }
    }

    /// <summary>
    /// Unity calls this on release over this object's collider. A second release within threshold
    /// of the first is a double-click; doubleClickStart becomes -1 so a third quick release starts
    /// a new pair.
    /// </summary>
    void OnMouseUp()
    {
        if (isShown)
            return;
        if (Time.time-doubleClickStart<threshold)
        {
            OnDoubleClick();
            doubleClickStart = -1;
            checkDoubleClick = false;
        }
        else
        {
            t=0;
            doubleClickStart = Time.time;
            checkDoubleClick = true;
        }
    }

    void OnDoubleClick()
    {
        ShowScreenCam();
    }

    void OnSingleClick()
    {
    }

    /// <summary>
    /// Undoes ShowScreenCam: it restores the zoom, cameras, canvases, input, mouse flag and saved
    /// zoom step.
    /// </summary>
    void HideScreenCam()
    {
        screenCamera.orthographicSize = defaultCamSize;

        isShown = false;
        screenCamObj.SetActive(false);
        playerCamObj.SetActive(true);
        ShowAllCanvas();
        screenCamCanvasObj.SetActive(false);
        if (PlayerAnimationManager.instance)
            PlayerAnimationManager.instance.processInputs = true;
        AppManager.mouseBusy = false;
        ThirdPersonCamera.CameraController.instance.zoomOutStepValue = prevCamControllerZoomParam;
    }

    /// <summary>
    /// The help text depends on whether the local user presents non-video content. The camera
    /// controller's zoom step is saved, then set to 0 while the screen camera is shown.
    /// </summary>
    void ShowScreenCam()
    {
        isShown = true;
        screenCamObj.SetActive(true);
        playerCamObj.SetActive(false);
        HideAllCanvas();

        if (ScreenControlsHelper.instance.iAmPresenter && !YouTubeScreenHelper.instance.isYouTube)
            helpText.text = presenterText;
        else
            helpText.text = generalText;

        StartCoroutine(ShowHideScreenCamCanvas());
        ToolTipHelper.instance.HideToolTip();
        if (PlayerAnimationManager.instance)
            PlayerAnimationManager.instance.processInputs = false;
        AppManager.mouseBusy = true;
        prevCamControllerZoomParam = ThirdPersonCamera.CameraController.instance.zoomOutStepValue;
        ThirdPersonCamera.CameraController.instance.zoomOutStepValue = 0f;
    }

    IEnumerator ShowHideScreenCamCanvas()
    {
        screenCamCanvasObj.SetActive(true);
        yield return new WaitForSecondsRealtime(5f);
    }

    void HideAllCanvas()
    {
        // FindObjectsOfType returns only active canvases, so ShowAllCanvas re-enables exactly
        // those and leaves canvases that were already inactive alone.
        canvasArray = GameObject.FindObjectsOfType<Canvas>();
        for (int i = 0; i < canvasArray.Length; i++)
        {
            canvasArray[i].gameObject.SetActive(false);
        }
    }

    void ShowAllCanvas()
    {
        if (canvasArray == null) return;
        for (int i = 0; i < canvasArray.Length; i++)
        {
            canvasArray[i].gameObject.SetActive(true);
        }
    }

	void OnMouseEnter()
	{
		if (isShown)
			return;
		ToolTipHelper.instance.ShowToolTip("Double-click to expand");	
	}

	void OnMouseExit()
	{
		if (isShown) return;
		ToolTipHelper.instance.HideToolTip();	
	}

	public void MuteFromScreenCam()
	{
		PTTScript.instance.Mute();
	}

	void UnmuteFromScreenCam()
	{
		PTTScript.instance.Unmute();
	}
}
