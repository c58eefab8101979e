/*
 * Forwards this trigger's enter and exit events, for any collider, to the UnityEvents assigned in
 * the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerHelper : MonoBehaviour
{
	public UnityEvent onEnterCallback;
	public UnityEvent onExitCallback;

	private void OnTriggerEnter(Collider other)
	{
		if (onEnterCallback != null)
			onEnterCallback.Invoke();
	}

    private void OnTriggerExit(Collider other)
    {
		if (onExitCallback != null)
			onExitCallback.Invoke();
	}
}
