/*
 * Lets the player sit on a seat by double-clicking its collider. Hovering registers the seat with
 * PlayerAnimationManager, highlights it and shows a tooltip. Mouse-up times clicks against a 0.3 s
 * window: a second release inside it fires OnDoubleClickEvent and SitGeneric, while Update closes
 * the window after a lone click.
 */
using UnityEngine;
using UnityEngine.Events;

public class GenericSeatHelper : MonoBehaviour
{
    [Space]
    [Header("Target Anim State")]
    public int targetAnimState = 13;

    public Transform spawnTrans;

    /// <summary>
    /// Double-click window in seconds, measured against scaled Time.time and deltaTime.
    /// </summary>
    float threshold = 0.3f;
    public GameObject highlightProjector;
    
    [Space]
    public UnityEvent OnDoubleClickEvent;

    bool checkDoubleClick;
    float doubleClickStart;
    float t;
    UnityEngine.EventSystems.EventSystem currentES;

    // Start is called before the first frame update
    void Start()
    {
        currentES = UnityEngine.EventSystems.EventSystem.current;
        highlightProjector.SetActive(false);
    }


    private void OnDestroy()
    {
        highlightProjector = null;
        OnDoubleClickEvent = null;
        spawnTrans = null;
    }


    // Update is called once per frame
    void Update()
    {
        if (!checkDoubleClick)
        {
            return;
        }

        // Time since the first click; past the window it counts as a single click, and the next
        // release opens a new window.
        t += Time.deltaTime;

        if (t > threshold)
        {
            checkDoubleClick = false;
            OnSingleClick();
        }
    }


    public void Highlight(bool state)
    {
        highlightProjector.SetActive(state);
    }


    private void OnMouseEnter()
    {
        if (PlayerAnimationManager.instance)
        {
            // Already the current seat: returns without highlighting or showing the tooltip again.
            if(PlayerAnimationManager.instance.currentGenericSeat == this)
            {
                return;
            }

            PlayerAnimationManager.instance.SetCurrentGenericSeat(this);
        }
        Highlight(true);
        ToolTipHelper.instance.ShowToolTip("Double-click to sit");
    }

    private void OnMouseExit()
    {
        if (PlayerAnimationManager.instance)
        {
            PlayerAnimationManager.instance.RemoveCurrentGenericSeat(this);
        }
        Highlight(false);
        ToolTipHelper.instance.HideWithDelay();
    }


    private void OnMouseUp()
    {
        // E.g. releases at 10.00 s and 10.20 s are 0.20 s apart, under 0.3, so they count as a
        // double click; a second release at 10.40 s would open a new window instead. Setting -1
        // after a double click makes the next release a first click.
        if(Time.time - doubleClickStart < threshold)
        {
            this.OnDoubleClick();
            doubleClickStart = -1f;
            checkDoubleClick = false;
        }
        else
        {
            t = 0f;
            doubleClickStart = Time.time;
            checkDoubleClick = true;
        }
    }

    private void OnDoubleClick()
    {
        // Ignored while the pointer is over a UI element.
        if (currentES.IsPointerOverGameObject())
        {
            return;
        }

        if (OnDoubleClickEvent != null)
        {
            OnDoubleClickEvent.Invoke();
        }

        PlayerAnimationManager.instance.SitGeneric();
    }


    private void OnSingleClick()
    {
    }
}
