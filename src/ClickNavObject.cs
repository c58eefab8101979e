/*
 * Turns a world object into a hover tooltip and double-click teleport target. Mouse releases are
 * timed: a second release inside the threshold counts as a double click and asks ClickNavHelper to
 * move to one or two spawn transforms with random horizontal jitter. A lone release arms a timer
 * that Update runs down before calling the single-click handler. Trigger contact toggles
 * doYourThing, which gates hover, exit and teleport handling.
 */
using UnityEngine;

using UnityEngine.EventSystems;

public class ClickNavObject : MonoBehaviour
{

    [Header("Message to show")]
    public string message = "";

    //checking for double click purpose
    bool checkDoubleClick = false;
    float doubleClickStart = 0;
    float threshold = 0.3f; //for double click

    /// <summary>
    /// Seconds since the first release; Update compares it with threshold.
    /// </summary>
    float t = 0;

    public Transform mySpawnObj;
    public Transform mySpawnObj2;
    public bool doNotRotate;

    public bool doYourThing = true;
    /// <summary>
    /// Half-width of the random X and Z offset; with 2, each target lands up to 2 units either side
    /// of its spawn point, with height unchanged.
    /// </summary>
    public float randomDist=2;

    void OnMouseEnter()
    {
        if (!doYourThing) return;
        if (EventSystem.current.IsPointerOverGameObject())
        {
            //Once we hover over the gameobject, this check will first early exit and prevent the navigating or the display of tool tip - just in case the user is hovering on UI canvas while the cursor passed behind the gameObject                 
            return;
        }
        if (!string.IsNullOrEmpty(message))
        {
            var msg = message;
            //don't show double click if they've already pressed it once before.
            if (!AppManager.doubleClickNavDone && !message.Contains("Double-click"))
            {
                msg += " (Double-click to teleport)";
            }
            ToolTipHelper.instance.ShowToolTip(msg);
        }
    }

    void OnMouseExit()
    {
        if (!doYourThing) return;
        ToolTipHelper.instance.HideWithDelay();
    }

    void Update()
    {
        if (!checkDoubleClick) return;
        t += Time.deltaTime;
        // Example: with threshold 0.3 at a steady 60 fps, roughly 19 frames pass before t exceeds
        // it and the click resolves as single.
        if (t > threshold)
        {
            checkDoubleClick = false;
            OnSingleClick();
        }
    }

    void OnMouseUp()
    {
        // A release 0.2 s after the first is under the 0.3 threshold and counts as double. Setting
        // the start to -1 means the next release always opens a new window rather than chaining
        // into another double.
        if(Time.time - doubleClickStart < threshold)
        {
            //Double Click
            OnDoubleClick();
            doubleClickStart = -1;
            checkDoubleClick = false;
        }
        else
        {
            t = 0;
            doubleClickStart = Time.time;
            checkDoubleClick = true;
        }
    }

    /// <summary>
    /// Double Click (teleport)
    /// </summary>
    void OnDoubleClick()
    {
        if (!doYourThing) return;
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        if (!AppManager.doubleClickNavDone) AppManager.doubleClickNavDone = true;

        // has a spawn hook
        if (mySpawnObj != null)
        {
            ToolTipHelper.instance.HideToolTip();

            // doNotRotate passes positions only, otherwise the spawn rotations go along too; a
            // second transform adds a second target with its own jitter.
            if (doNotRotate)
            {
                if (mySpawnObj2 != null)
                {
                    ClickNavHelper.instance.MoveTo(mySpawnObj.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)),
                    mySpawnObj2.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)));
                }
                else
                {
                    ClickNavHelper.instance.MoveTo(mySpawnObj.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)));
                }
            }
            else
            {
                if (mySpawnObj2 != null)
                {
                    ClickNavHelper.instance.MoveTo(mySpawnObj.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)),
                    mySpawnObj2.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)), mySpawnObj.rotation, mySpawnObj2.rotation);
                }
                else
                {
                    ClickNavHelper.instance.MoveTo(mySpawnObj.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)),
                    mySpawnObj.rotation);
                }
            }
        }
    }

    void OnSingleClick()
    {
        // this is a normal click
    }

    void OnTriggerEnter(Collider other)
    {
        // Any collider entering disables hover and teleport handling until one leaves again.
        doYourThing = false;
        ToolTipHelper.instance.HideWithDelay();
    }

    void OnTriggerExit(Collider other)
    {
        doYourThing = true;
        ToolTipHelper.instance.HideWithDelay();
    }
}
