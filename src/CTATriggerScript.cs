/*
 * Shows the shared call-to-action panel with this object's text, button and event when any
 * collider enters its trigger, and hides it on exit.
 */
using UnityEngine;
using UnityEngine.Events;

public class CTATriggerScript : MonoBehaviour
{
    public string messageText = "Action text";
    public string buttonText = "Button";
    public bool showButton = true;
    public bool notForKids;
    public UnityEvent myEvent;

    private void Start()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        CTAHelper.instance.SetupAndShowCTA(messageText, buttonText, myEvent, showButton);
    }

    private void OnTriggerExit(Collider other)
    {
        CTAHelper.instance.ShowCTA(false);
    }
}
