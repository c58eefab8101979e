/*
 * Works only in auto-test mode; otherwise Awake destroys the object. It drives the player animator
 * with random Speed and Direction values every 3–7 real seconds. Pressing M switches between this
 * random driving and normal input by flipping processInputs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoModeHelper : MonoBehaviour
{
    public PlayerAnimationManager myPlayerAnimator;

    public static AutoModeHelper instance;

    private void Awake()
    {
        if (!AppManager.instance.autoTest)
        {
            Destroy(gameObject);
        }
        instance = this;
    }
    void Start()
    {
        StartCoroutine(AutoDecisionMaker());
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            // Stopping the coroutines first keeps at most one AutoDecisionMaker running after a
            // toggle.
            StopAllCoroutines();
            if (!myPlayerAnimator.processInputs)
            {
                myPlayerAnimator.processInputs = true;
            }
            else
            {
                myPlayerAnimator.processInputs = false;
                StartCoroutine(AutoDecisionMaker());
            }
        }
    }


    IEnumerator AutoDecisionMaker()
    {


        while (true)
        {
            // Each magnitude gets a random sign, so Speed falls in ±[1, 2.5] and Direction in
            // ±[0.5, 1]; for example, 1.8 with fwdm -1 sends Speed -1.8.
            float fwd = UnityEngine.Random.Range(1f, 2.5f);
            float side = UnityEngine.Random.Range(0.5f, 1f);

            float fwdm = 1f;
            // The integer Range gives 0–99, so a result below 50 is an even chance.
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                fwdm = -1f;
            }


            float sidem = 1f;
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                sidem = -1f;
            }

            if (myPlayerAnimator != null && myPlayerAnimator.animator != null)
            {
                myPlayerAnimator.animator.SetFloat("Speed", fwd * fwdm);
                myPlayerAnimator.animator.SetFloat("Direction", side * sidem);
            }
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(3f, 7f));
        }

        


    }
}
