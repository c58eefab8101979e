/*
 * Persistent singleton that sets the hardware cursor to a pointer or grab texture. It picks the HD
 * or SD pair once in Start from the screen DPI, and SetDefaultCursor restores the system cursor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CursorManager : MonoBehaviour
{

    public static CursorManager instance = null;

    public Texture2D pointerCursorTexSD; //default buttons
    public Texture2D grabbedCursorTexSD; //draggable objects

    public Texture2D pointerCursorTexHD; //default buttons
    public Texture2D grabbedCursorTexHD; //draggable objects

    Texture2D pointerCursorTex; //default buttons
    Texture2D grabbedCursorTex; //draggable objects

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }

        DontDestroyOnLoad(this.gameObject);
    }
    // Start is called before the first frame update
    void Start()
    {
        // Screens above 140 DPI get the HD textures; a display whose DPI is unknown reports 0 and
        // gets SD.
        if (Screen.dpi > 140)
        {
            pointerCursorTex = pointerCursorTexHD;
            grabbedCursorTex = grabbedCursorTexHD;
        }
        else
        {
            pointerCursorTex = pointerCursorTexSD;
            grabbedCursorTex = grabbedCursorTexSD;
        }
    }

    public void SetPointerCursor()
    {
        // Both custom cursors use a hotspot 10 pixels right of the texture's top-left corner.
        Cursor.SetCursor(pointerCursorTex, new Vector2(10, 0), CursorMode.Auto);
    }

    public void SetGrabbedCursor()
    {
        Cursor.SetCursor(grabbedCursorTex, new Vector2(10, 0), CursorMode.Auto);
    }

    public void SetDefaultCursor()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
