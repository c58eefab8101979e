/*
 * Makes a world-space object act as a mouse button. While hovered it grows by hoverScale, shows
 * the pointer cursor and fires the enter and exit events, and on release it invokes myEvent. All
 * scaling is relative to the scale captured in Start.
 */
using UnityEngine;
using UnityEngine.Events;

public class WorldButtonScript : MonoBehaviour
{
    private float hoverScale = 1.2f;
    private float clickScale = 1.0f;
    private Vector3 refScale;

    public UnityEvent myEvent;
    public UnityEvent onEnterEvent;
    public UnityEvent onExitEvent;
    // Start is called before the first frame update
    void Start()
    {
        refScale = transform.localScale;        
    }

    void OnMouseEnter()
    {
        transform.localScale = refScale * hoverScale;

        if (CursorManager.instance)
        {
            CursorManager.instance.SetPointerCursor();
        }

        if (onEnterEvent != null)
        {
            onEnterEvent.Invoke();
        }

    }

    void OnMouseExit()
    {
        transform.localScale = refScale;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

        if (onExitEvent != null)
        {
            onExitEvent.Invoke();
        }
    }

    void OnMouseDown()
    {
        transform.localScale = refScale;
    }

    /// <summary>
    /// Scale and cursor are reset after myEvent runs, so the hover size, e.g. (1.2,1.2,1.2) for a
    /// (1,1,1) button, does not persist.
    /// </summary>
    void OnMouseUp()
    {
        transform.localScale = refScale * hoverScale;

        myEvent.Invoke();

        transform.localScale = refScale;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
