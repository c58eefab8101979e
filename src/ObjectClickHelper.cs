/*
 * Tells single clicks from double clicks on this object's collider, and shows an optional tooltip
 * on hover.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ObjectClickHelper : MonoBehaviour
{
    [Header("Message to show")]
    public string message = "";

    public UnityEvent onSingleClick;
    public UnityEvent onDoubleClick;

    float threshold = 0.3f;
    bool checkDoubleClick = false;
    float doubleClickStart;
    float t;

    void OnMouseEnter() {
        if (!String.IsNullOrEmpty(message))
            ToolTipHelper.instance.ShowToolTip(message);
    }

    void OnMouseExit() {
        ToolTipHelper.instance.HideWithDelay();
    }

    void Update() {
        if (checkDoubleClick) {
            t += Time.deltaTime;
            if (t > threshold) {
                checkDoubleClick = false;
                onSingleClick?.Invoke();
            }
        }
    }
    
    /// <summary>
    /// A release within 0.3 s of the previous one fires the double-click event and cancels the
    /// pending single click; otherwise Update counts up and fires the single-click event once 0.3 s
    /// pass with no second release. Setting the start to -1 keeps a third quick release from
    /// counting as another double.
    /// </summary>
    void OnMouseUp () {
        if (Time.time - doubleClickStart < threshold) {
            // double click detected
            onDoubleClick.Invoke();
            
            // reset
            doubleClickStart = -1.0f;
            checkDoubleClick = false;
        }
        else {
            // start checking
            t = 0.0f;
            doubleClickStart = Time.time;
            checkDoubleClick = true;
        }
    }
}
