/*
 * Teleports the player near a target transform and closes the expanded map two unscaled seconds
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class TeleportToHelper : MonoBehaviour
{
    public Transform targetLocation;
	float randomDist = 1f;

    public void TeleportToLocation()
	{
        ToastManager.instance.showToast("Teleporting...");
		StartCoroutine(CloseMapWithDelay());
        // Adds up to randomDist on x and z. For example, a target at (10,0,5) lands somewhere in
        // (9..11, 0, 4..6).
        PlayerAnimationManager.instance.TeleportTo(targetLocation.position + new Vector3(Random.Range(-randomDist, randomDist), 0, Random.Range(-randomDist, randomDist)), targetLocation.rotation);
	}

	IEnumerator CloseMapWithDelay()
	{
		yield return new WaitForSecondsRealtime(2);
		ExpandedMapHelper.instance.gameObject.SetActive(false);
	}
}
