/*
 * Zoom buttons change the minimap camera's orthographic size by delta, clamped to min/max. For
 * example, at size 12 with delta 5, zooming in gives max(10, 7) = 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMapZoomScript : MonoBehaviour
{
    public Camera MiniMapCamRef;
    public int delta = 5;

    public int minCamOrthoSize = 10;
    public int maxCamOrthoSize = 50;

    public void ZoomInClicked()
    {
        MiniMapCamRef.orthographicSize = Mathf.Max(minCamOrthoSize, MiniMapCamRef.orthographicSize - delta);
    }

    public void ZoomOutClicked()
    {
        MiniMapCamRef.orthographicSize = Mathf.Min(maxCamOrthoSize, MiniMapCamRef.orthographicSize + delta);
    }
}
