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
        float temp = MiniMapCamRef.orthographicSize - delta;
        MiniMapCamRef.orthographicSize = Mathf.Max(minCamOrthoSize, temp);
    }

    public void ZoomOutClicked()
    {
        float temp = MiniMapCamRef.orthographicSize + delta;
        MiniMapCamRef.orthographicSize = Mathf.Min(maxCamOrthoSize, temp);
    }
}
