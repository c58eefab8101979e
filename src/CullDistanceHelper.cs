/*
 * Copies the per-layer cull distances onto the player camera at start and again whenever
 * UpdateLayerCullDist is called after the array changes.
 */
using UnityEngine;

public class CullDistanceHelper : MonoBehaviour
{
    [Header("Layer Cull Distances")]
    public float[] layerCullDistances = new float[32];

    public Camera playerCam;

    void Start()
    {
        playerCam.layerCullDistances = layerCullDistances;
    }

    public void UpdateLayerCullDist()
    {
        playerCam.layerCullDistances = layerCullDistances;
    }
}
