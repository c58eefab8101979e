/*
 * NPC that faces any collider inside its trigger and replays an ask animation every 5–9 seconds.
 * On exit it returns to State 0 and, if returnToStartRot is set, to its starting rotation.
 * StopAsking disables this for good and hides its own call-to-action trigger and the shared CTA.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutobotSimpleScript : MonoBehaviour
{
    public bool stopAsking;
    bool isAsking;
    public Animator myAnimator;
    public Transform target;
    public CTATriggerScript myCTATrigger;
    public bool returnToStartRot = true;
    public Quaternion startRot;

    void Start()
    {
        startRot = transform.rotation;
    }

    void Update()
    {
        if (isAsking)
        {
            if (target != null)
            {
                // Using its own y keeps the turn around the vertical axis only.
                transform.LookAt(new Vector3(target.position.x, transform.position.y, target.position.z));
            }
        }
    }
    IEnumerator AskRepeat()
    {
        while (true)
        {
            AskForSomething();
            // The integer Range yields whole seconds from 5 to 9.
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(5,10));
        }
    }

    void AskForSomething()
    {
        myAnimator.SetInteger("State", 1);
    }

    private void OnTriggerEnter(Collider other)
    {
        // After StopAsking, new entries are ignored.
        if (stopAsking)
        {
            return;
        }
        isAsking = true;
        target = other.transform;
        StartCoroutine("AskRepeat");
    }

    private void OnTriggerExit(Collider other)
    {
        isAsking = false;
        // Ends AskRepeat so the ask animation stops repeating.
        StopAllCoroutines();
        myAnimator.SetInteger("State", 0);
        if (returnToStartRot)
        {
            this.transform.rotation = startRot;
        }
        target = null;
    }

    public void StopAsking()
    {
        isAsking = false;
        stopAsking = true;
        myAnimator.SetInteger("State", 0);
        if (myCTATrigger != null)
        {
            myCTATrigger.gameObject.SetActive(false);
        }
        CTAHelper.instance.ShowCTA(false); 
        StopAllCoroutines();
    }
}
