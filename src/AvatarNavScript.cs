/*
 * Steps the shared avatar renderer backward for a negative direction and forward otherwise, while
 * a pointer is held on this element. A press steps once right away and starts AvatarChange, which
 * repeats the step after a shrinking real-time wait. Release restores the .4 second wait and stops
 * the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class AvatarNavScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public int direction = 1;
    float timeInterval = 1f;
    float defaultInterval = .4f;
    float minInterval = .1f;
    float decrement = .95f;
    bool pointerDown;

    IEnumerator AvatarNavCoroutine;
    void Start()
    {
        Reset();
    }

    IEnumerator AvatarChange()
    {
        while (pointerDown)
        {
            yield return new WaitForSecondsRealtime(timeInterval);
            if (pointerDown)
            {
                if (direction < 0)
                    AvatarRenderer.instance.ShowPrev();
                else
                    AvatarRenderer.instance.ShowNext();

                // Each repeat multiplies the wait by .95, giving .4, .38, .361 and so on, until it
                // is clamped at .1 after about 28 steps.
                timeInterval *= decrement;
                timeInterval = Mathf.Max(minInterval, timeInterval);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDown = true;
        if (direction < 0)
            AvatarRenderer.instance.ShowPrev();
        else
            AvatarRenderer.instance.ShowNext();
        
        StartCoroutine("AvatarChange");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Reset();
        StopCoroutine("AvatarChange");
    }

    private void Reset()
    {
        pointerDown = false;
        timeInterval = defaultInterval;
    }
}
