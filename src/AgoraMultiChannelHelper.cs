/*
 * Turns a transform's position into 1-based voice-channel cell indices along x and z, measured in
 * origin's local space with cells increment wide. target is the player transform that
 * AgoraVoiceHelper reads each second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AgoraMultiChannelHelper : MonoBehaviour
{
    public static AgoraMultiChannelHelper instance;
	public Transform origin;
	[HideInInspector]
	public Transform target;

	private float xValue;

	public float increment;

	void Awake()
	{
		instance = this; 
	}

	void Start()
	{
	}

	void OnDestroy()
	{
		instance = null;
		origin = null;
		target = null;
	}

	public int GetChannelIndexFor(Transform t)
	{
		// In 2D mode both indices are zero-padded to three digits, joined and parsed as one
		// number. For example, local x 25 and z 5 with increment 10 give cells 3 and 1, then
		// "003001", returned as 3001.
		if(AppManager.instance.is2dMultiChannel)
		{
			Vector3 tPos = origin.InverseTransformPoint(t.position);
			int xInt = (int)(tPos.x / increment) + 1;
			int zInt = (int)(tPos.z / increment) + 1;
			return int.Parse(string.Format("{0:000}", xInt) + string.Format("{0:000}", zInt));
		}
		else
		{
			// The int cast truncates toward zero, so any local x between -increment and increment
			// falls in cell 1.
			return (int)(origin.InverseTransformPoint(t.position).x / increment) + 1;
		}
	}

	public int GetXChannelIndexFor(Transform t)
	{
		return (int)(origin.InverseTransformPoint(t.position).x / increment) + 1;
	}

	public int GetZChannelIndexFor(Transform t)
	{
		return (int)(origin.InverseTransformPoint(t.position).z / increment) + 1;
	}

	public int GetXChannelIndexForPlayer()
	{
		return (int)(origin.InverseTransformPoint(target.position).x / increment) + 1;
	}

	public int GetZChannelIndexForPlayer()
	{
		return (int)(origin.InverseTransformPoint(target.position).z / increment) + 1;
	}

	IEnumerator AnnounceMyChannel()
	{
		while(true)
		{
			yield return new WaitForSecondsRealtime(2);
			string zPart = string.Format("{0:000}", GetZChannelIndexForPlayer());
			string xPart = string.Format("{0:000}", GetXChannelIndexForPlayer());
			ToastManager.instance.showToast(xPart + zPart);
		}
	}
}
