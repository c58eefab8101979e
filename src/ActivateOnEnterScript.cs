/*
 * When any collider enters this trigger, the colliders in enableTheseColliders are switched on,
 * those in disableTheseColliders are switched off, and myEnterEvent fires. On exit both lists are
 * flipped back and myExitEvent fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActivateOnEnterScript : MonoBehaviour
{
	public List<Collider> enableTheseColliders = new List<Collider>(); 
	public List<Collider> disableTheseColliders = new List<Collider>(); 
	public UnityEngine.Events.UnityEvent myEnterEvent;
	public UnityEngine.Events.UnityEvent myExitEvent;

	void OnTriggerEnter(Collider other) {
		// Null entries are passed over, so unassigned or destroyed colliders in either list are
		// ignored.
		foreach(Collider c in enableTheseColliders)
		{
			if(c != null)
			{
				c.enabled = true;
			}
		}
		foreach(Collider c in disableTheseColliders)
		{
			if(c != null)
			{
				c.enabled = false;
			}
		}
		myEnterEvent?.Invoke();
	}
	void OnTriggerExit(Collider other) {
		foreach(Collider c in enableTheseColliders)
		{
			if(c != null)
			{
				c.enabled = false;
			}
		}
		foreach(Collider c in disableTheseColliders)
		{
			if(c != null)
			{
				c.enabled = true;
			}
		}
		myExitEvent?.Invoke();
	}
}
