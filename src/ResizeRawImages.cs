/*
 * Refits each listed raw image to its parent whenever this object's RectTransform changes size,
 * skipping null entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResizeRawImages : MonoBehaviour
{
    public List<RawImage> theseRawImages = new List<RawImage>();

    private void OnRectTransformDimensionsChange() {

        foreach (RawImage rawImage in theseRawImages) {
                if (rawImage != null) {
                    rawImage.SizeToParent(0);
                }
            }
    }
}
