using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResizeRawImages : MonoBehaviour
{
    public List<RawImage> theseRawImages = new List<RawImage>();

    private void OnRectTransformDimensionsChange() {

        foreach (RawImage go in theseRawImages) {
                if (go != null) {
                    go.SizeToParent(0);
                }
            }
    }
}
