/*
 * Shows a fixed tooltip string while the pointer is over this UI element. The showingUITooltip
 * flag stops ToolTipHelper from hiding it because the pointer is over UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIToolTipScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string tooltipString;

    public void OnPointerEnter(PointerEventData eventData)
    {
		ToolTipHelper.instance.ShowToolTip(tooltipString);
        ToolTipHelper.instance.showingUITooltip = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ToolTipHelper.instance.HideToolTip();
        ToolTipHelper.instance.showingUITooltip = false;
    }
}
