/*
 * Singleton holding settings shared by every chair: the highlight material and where a seated
 * player is placed.
 */
using UnityEngine;

public class AudiUsherScript : MonoBehaviour
{
    public static AudiUsherScript instance;
    public float sitOffset = 0.5f;
    public Transform lookToTarget;
    public Material chairHighlightMaterial;
    void Awake()
    {
        instance = this;
    }

    public Vector3 GetSitPosition(Vector3 seatPosition)
    {
        // Steps from the seat toward lookToTarget by sitOffset units; for example, a target 2
        // units along x gives the seat plus (0.5, 0, 0).
        return seatPosition + (lookToTarget.position-seatPosition).normalized * sitOffset;
    }
    private void OnDestroy()
    {
        instance = null;
        chairHighlightMaterial = null;
        lookToTarget = null;
    }
}
