/*
 * Keeps one frame-rate controller alive across scenes and draws an optional FPS readout. Awake
 * applies normal vsync pacing and builds the on-screen box. Update keeps a smoothed frame time,
 * and Left Shift + Left Alt + F toggles whether OnGUI draws it.
 */
using UnityEngine;

public class FPSManager : MonoBehaviour {
    private float deltaTime = 0.0f;
    private bool calcFPS = true;

    private bool showFPS = false;

    public static FPSManager instance;

    private void Awake() {
        //manage singleton
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            // Later copies destroy their own object, so only the first survives scene loads.
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);

        NormalFPSMode();
        SetupGUI();
    }


    
    /// <summary>
    /// vSyncCount is the number of vertical blanks per frame; on a 60 Hz display 4 gives about 15
    /// fps, 2 about 30 and 1 about 60.
    /// </summary>
    public void LowFPSMode()
    {
        SetFPS(4);
    }

    public void NormalFPSMode()
    {
        SetFPS(2);
    }
    
    public void HighFPSMode()
    {
        SetFPS(1);
    }
    
    public void SetFPS(int vSync, int frameRate = 30)
    {
        QualitySettings.vSyncCount = vSync;
        Application.targetFrameRate = frameRate;
    }

    private void Update() {
        if (calcFPS) {
            // Moving average: each frame moves 10% toward the latest unscaled frame time, e.g.
            // 0.020 s and a 0.030 s frame give 0.021 s.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        }

        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.F)) {
            showFPS = !showFPS;
        }

    }

    private void OnGUI() {
        if(!showFPS){
            return;
        }
        // E.g. a smoothed 0.0167 s shows as 16.7 ms (60 fps).
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Box(rect, text, style);
    }

    GUIStyle style;
    Rect rect;

    private void SetupGUI() {
        int w = Screen.width, h = Screen.height;
        style = new GUIStyle();
        // Sizes use the screen height read once in Awake; at 1080 px the box sits 270 px from the
        // top, measures 183 by 43 px and uses 21 px text.
        rect = new Rect(0, h*0.25f, h*17/100, h*4/100);
        style.alignment = TextAnchor.MiddleCenter;
        style.fontSize = h*2/100;
        style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
        style.normal.background = MakeTex(2, 2, new Color(0f, 0f, 0f, 1f));

    }

    /// <summary>
    /// Builds a solid-colour texture for the box background.
    /// </summary>
    Texture2D MakeTex(int width, int height, Color col)
    {
        Color[] pix = new Color[width * height];
        for (int i = 0; i < pix.Length; i++)
            pix[i] = col;
        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();
        return result;
    }
}
