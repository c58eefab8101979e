/*
 * Represents one task badge whose done state is a bool in ObscuredPrefs under uniqueID.
 * CheckAndActivate reads that bool and Complete writes it once. Both then call SetActive, which
 * repaints the badge from the manager's active or inactive colors and records isCompleted so that
 * finished badges stop showing their hint tooltip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CodeStage.AntiCheat.Storage;
using UnityEngine.EventSystems;

public class TaskBadgeScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image badgeImage;
    public Image badgeImage2;
    public Image badgeBKG;

    public string message;
    public string hint;
    public TextMeshProUGUI messageText;

    [Header("Must be unique across app")]
    public string uniqueID;

    [Header("Shown on completed the task")]
    public string taskCompleteMssg;

    bool isCompleted = false;

    /// <summary>
    /// Runs on each enable, so the label is reset to message every time the badge appears.
    /// </summary>
    private void OnEnable()
    {
        messageText.text = message;
    }

    public bool CheckAndActivate()
    {
        if (ObscuredPrefs.GetBool(uniqueID, false))
        {
            SetActive(true);
            return true;
        }
        else
        {
            SetActive(false);
            return false;
        }
    }

    /// <summary>
    /// Returns true only on the first completion of this ID. After the key is stored, calls change
    /// nothing and return false, which TaskBadgeManager uses to reward a task only once.
    /// </summary>
    public bool Complete()
    {
        if (!ObscuredPrefs.GetBool(uniqueID, false))
        {
            ObscuredPrefs.SetBool(uniqueID, true);
            SetActive(true);
            return true;
		}

        return false;
    }

	/// <summary>
	/// Needs TaskBadgeManager.instance to be set, since every color comes from it.
	/// </summary>
	public void SetActive(bool state)
	{
        if (!state)
        {
            badgeImage.color = TaskBadgeManager.instance.inactiveColor;
            badgeImage2.color = TaskBadgeManager.instance.inactiveLogoColor;
            badgeBKG.color = TaskBadgeManager.instance.inactiveColor;
        }
        else{
            badgeImage.color = TaskBadgeManager.instance.activeColor;
            badgeImage2.color = TaskBadgeManager.instance.activeIconColor;
            badgeBKG.color = TaskBadgeManager.instance.activeColor;
        }
        isCompleted = state;
	}

    IEnumerator ToastWithDelay(string thisString)
    {
        yield return new WaitForSecondsRealtime(3);
        ToastManager.instance.showToast(thisString);
    }

	public void OnPointerEnter(PointerEventData eventData)
	{
        // Finished badges show no hint. Exit still hides the tooltip in either case.
        if (isCompleted)
            return;
        
        ToolTipHelper.instance.ShowToolTip(hint);
        // While this is true, ToolTipHelper keeps the tooltip visible even though the pointer is
        // over UI.
        ToolTipHelper.instance.showingUITooltip = true;
    }

	public void OnPointerExit(PointerEventData eventData)
	{
        ToolTipHelper.instance.HideToolTip();
        ToolTipHelper.instance.showingUITooltip = false;
	}
}
