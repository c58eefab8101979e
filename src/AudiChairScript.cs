/*
 * Tells single clicks from double clicks on a chair, and a double click that is not over UI makes
 * PlayerAnimationManager sit. A first click starts a timer that Update advances. A second click
 * within threshold seconds counts as a double; otherwise Update calls OnSingleClick once the
 * window passes. Hovering registers the chair with PlayerAnimationManager and shows a tooltip, and
 * Highlight switches between the usher's highlight material and the material captured in Start.
 */
using Photon.Pun;
using UnityEngine;

public class AudiChairScript : MonoBehaviour
{
    private Material defaultMaterial;
    private Renderer myRenderer;

    /// <summary>
    /// True while waiting to see whether a second click follows the first.
    /// </summary>
    bool checkDoubleClick = false;
    float doubleClickStart;
    float threshold = 0.3f;
    float t;

    void Start()
    {
        myRenderer = this.GetComponent<Renderer>();
        // Captured before any highlighting so that Highlight(false) can put it back.
        defaultMaterial = myRenderer.material;
    }

    private void OnDestroy()
    {
        myRenderer = null;
        defaultMaterial = null;
    }

    void Update()
    {
        if (!checkDoubleClick)
        {
            return;
        }
        t += Time.deltaTime;
        if (t > threshold)
        {
            checkDoubleClick = false;
            OnSingleClick();
        }
    }

    public void Highlight(bool state)
    {
        if (state)
        {
            myRenderer.material = AudiUsherScript.instance.chairHighlightMaterial;
            return;
        }
        myRenderer.material = defaultMaterial;
    }

    private void OnMouseEnter()
    {
        if (PlayerAnimationManager.instance)
        {
            PlayerAnimationManager.instance.SetCurrentAudiChair(this);
        }

        ToolTipHelper.instance.ShowToolTip("Double-click to sit");
    }

    private void OnMouseExit()
    {
        if (PlayerAnimationManager.instance)
        {
            PlayerAnimationManager.instance.RemoveCurrentAudiChair(this);
        }

        ToolTipHelper.instance.HideWithDelay();
    }

    private void OnMouseUp()
    {
        // Example: a first click at 10.0 stores 10.0, and a second at 10.2 gives 0.2 < 0.3, so it
        // is a double click.
        if (Time.time - doubleClickStart < threshold) //double click
        {
            OnDoubleClick();
            // With -1 stored, the next click's difference exceeds the threshold, so a third click
            // starts a new pair instead of counting as another double.
            doubleClickStart = -1;
            checkDoubleClick = false;
        }
        else //single
        {
            t = 0;
            doubleClickStart = Time.time;
            checkDoubleClick = true;
        }
    }

    void OnDoubleClick()
    {
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        PlayerAnimationManager.instance.Sit();
    }

    void OnSingleClick()
    {
    }

}
