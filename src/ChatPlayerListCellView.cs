/*
 * Shows one chat player-list entry. A click makes the stored ID the chat target and hides the
 * list.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine.EventSystems;

public class ChatPlayerListCellView : EnhancedScrollerCellView, IPointerClickHandler {
    public TextMeshProUGUI someTextText;

    public string myUserID;

    public void SetData(string userID) {
        myUserID = userID;

        if (userID.Equals("Everyone")) {
            someTextText.text = userID;
        }
        else {
            // Only the first comma-separated field is shown, e.g. "abc,7" displays "abc", while
            // myUserID keeps the full string.
            string[] allInfo = userID.Split(',');
            someTextText.text = allInfo[0];
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        ChatManager.instance.SetChatTarget(myUserID);
        ChatManager.instance.myChatPlayerListHelper.HidePlayerList();
    }
}
