/*
 * In edit mode, sets every direct child's PhotonView to Takeover ownership and turns on rotation
 * sync in its PhotonTransformView.
 */
using UnityEngine;
using Photon.Pun;

[ExecuteInEditMode]
public class AdjustPhotonViewEditor : MonoBehaviour
{
	void Start()
	{
		foreach(Transform t in transform)
		{
			t.GetComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Takeover;
			t.GetComponent<PhotonTransformView>().m_SynchronizeRotation = true;
		}
	}
	
}
