/*
 * Makes an NPC switch at random between dance states 3 and 7 every 8–12 real seconds. StopAsking
 * hides the call-to-action and halts all of its coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutobotDanceScript : MonoBehaviour
{
    bool stopAsking;
    bool isAsking;
    public Animator myAnimator;
    public CTATriggerScript myCTATrigger;
    Vector3 origPos;
    void Start()
    {
        origPos = transform.position;
        StartCoroutine(ChangeDanceRepeat());
    }

    IEnumerator ChangeDanceRepeat()
    {
        while (true)
        {
            if (UnityEngine.Random.Range(0f, 1f) < 0.5)
            {
                SetDance(3);
            }
            else
            {
                SetDance(7);
            }
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(8f, 12f));
        }
    }

    

    void SetDance(int state)
    {
        // The animator sees State 0 before the chosen dance, even when the same dance is picked
        // twice in a row.
        myAnimator.SetInteger("State", 0);
        StartCoroutine(SetStateWithDelay(state));
    }

    IEnumerator SetStateWithDelay(int state)
    {
        yield return new WaitForSecondsRealtime(1f);
        // Restores the original height before each dance and keeps the x and z left by the
        // previous one.
        transform.position = new Vector3(transform.position.x, origPos.y, transform.position.z);
        myAnimator.SetInteger("State", state);
    }
    public void StopAsking()
    {
        stopAsking = true;
        CTAHelper.instance.ShowCTA(false);
        myCTATrigger.gameObject.SetActive(false);
        // This also ends the dance loop and any pending delayed state change.
        StopAllCoroutines();
    }
}
