/*
 * Passes the start and end of a drag on this object to YouTubeScreenHelper.instance. Both handlers
 * need that instance to exist.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VideoSliderHelper : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
        YouTubeScreenHelper.instance.OnVideoSliderBeginDrag();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        YouTubeScreenHelper.instance.OnVideoSliderEndDrag();
    }
}
