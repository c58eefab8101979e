/*
 * Switches the mouse cursor for a UI element through pointer events: a pointer cursor while
 * hovering, a grab cursor while pressed, and the system cursor otherwise. The isHovering and
 * isClicked flags let a release decide what to restore, so a drag that ends off the element falls
 * back to the default.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class CursorClickDragScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public bool ShowPointer = true;
    public bool ShowGrabOnClick = true;
    bool isHovering;
    bool isClicked;
    public bool defaultOnClick;

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
        if (!ShowPointer) return;

        // While a press is held, the grab cursor stays even if the pointer re-enters.
        if (isClicked) return;
        if (CursorManager.instance)
        {
            CursorManager.instance.SetPointerCursor();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
        // Keeps the grab cursor while dragging outside the element; the release handler resets it
        // instead.
        if (isClicked && ShowGrabOnClick) return;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isClicked = true;

        if (!ShowGrabOnClick) return;
        if (CursorManager.instance)
        {
            CursorManager.instance.SetGrabbedCursor();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isClicked = false;

        if (!ShowPointer)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            return;
        }
        if (!CursorManager.instance) return;

        if (isHovering)
        {
            CursorManager.instance.SetPointerCursor();
        }
        else
        {
            CursorManager.instance.SetDefaultCursor();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (CursorManager.instance != null && defaultOnClick)
        {
            CursorManager.instance.SetDefaultCursor();
        }
    }
}
