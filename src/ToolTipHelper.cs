using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class ToolTipHelper : MonoBehaviour
{
    public static ToolTipHelper instance;

    Vector3 offsetTop = new Vector3(0, -70, 0);
    Vector3 offsetBottom = new Vector3(0, 0, 0);

    [Header("DO NOT EDIT BELOW ------------------")]
    public RectTransform canvasRectTransform;
    public RectTransform toolTipTransform;
    public TextMeshProUGUI textObj;

    Vector3 currentOffset;

    bool showing = false;
    public bool showingUITooltip = false;

    public Canvas tooltipCanvas;
    void Awake()
    {
        instance = this;
        HideToolTip();
    }

    private void OnDestroy()
    {
        instance = null;
        textObj = null;
        canvasRectTransform = null;
        toolTipTransform = null;
        tooltipCanvas = null;
    }

    void Start()
	{
        offsetTop = new Vector3(0, -tooltipCanvas.scaleFactor * 70, 0);
        StartCoroutine(RecalibOffset());
	}

    // Update is called once per frame
    void Update()
    {
        if (!showing)
            return;

        if (EventSystem.current.IsPointerOverGameObject() && !showingUITooltip)
        {
            toolTipTransform.gameObject.SetActive(false);
        }
        else
		{
            toolTipTransform.gameObject.SetActive(true);
        }

        currentOffset = offsetBottom;

        if (Input.mousePosition.y > Screen.height * .8f)
        {
            currentOffset = offsetTop;
        }

        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, Input.mousePosition + currentOffset, null, out localPos);
        toolTipTransform.localPosition = localPos;
    }

    public void ShowToolTip(string message)
	{
        toolTipTransform.gameObject.SetActive(true);
        textObj.text = message;
        showing = true;
    }

    public void HideWithDelay()
    {
        showing = false;
        StartCoroutine(HideToolTipWithDelay());
    }

	IEnumerator HideToolTipWithDelay()
	{
        yield return null;

        if(!showing)
		{
            HideToolTip();
        }
	}

	public void HideToolTip()
	{
        toolTipTransform.gameObject.SetActive(false);
        showing = false;
    }

    IEnumerator RecalibOffset()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(1);
            offsetTop = new Vector3(0, -tooltipCanvas.scaleFactor * 70, 0);
        }
    }
}
