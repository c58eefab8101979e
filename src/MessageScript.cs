/*
 * Shows one chat message row: each setter writes the owner and message text, then AdjustHeight
 * resizes the text background and outer background to fit. Width is capped at the text
 * background's width as read in Awake. Private messages get a direction prefix and a colour from
 * ChatManager. Hovering shows a copy button, which copies the message text to the system clipboard
 * and shows a toast.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MessageScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI ownerText;
    public RectTransform textBackground;
    public RectTransform messageBkg;
    public ProceduralImage messageImage;
    public GameObject copyButton;

    private float maxW;
    /// <summary>
    /// Stays 0 without an owner label, so no room is reserved for it.
    /// </summary>
    private float vertBufferForOwnerText;

    void Awake() {
        if (ownerText != null) {
            vertBufferForOwnerText = 5;
        }

        // Awake must run before any setter, since AdjustHeight caps width with this value.
        maxW = textBackground.sizeDelta.x;
    }

    void OnDestroy() {
        if (copyButton != null) {
            copyButton.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        messageText = null;
        ownerText = null;
        textBackground = null;
        messageBkg = null;
        messageImage = null;
        copyButton = null;
    }

    private float buffer = 7f;
    private float hBuffer = 10;

    public void SetMessage(string ownerString, string messageString) {
        ownerText.text = ownerString + ":";
        messageText.text = messageString;

        AdjustHeight();
    }

    public void SetMessage(string messageString) {
        messageText.text = messageString;

        AdjustHeight();
    }

    /// <summary>
    /// An empty from marks an outgoing message and an empty to an incoming one; if both are set,
    /// owner text and colour stay unchanged.
    /// </summary>
    public void SetMessagePrivate(string messageString, string from, string to) {
        if (string.IsNullOrEmpty(from)) {
            ownerText.text = "To ";
            ownerText.text += to + ":";
            ownerText.gameObject.SetActive(true);
            messageImage.color = ChatManager.instance.privateChatSelf;
        } else if (string.IsNullOrEmpty(to)) {
            ownerText.text = "(Private) ";
            ownerText.text += from + ":";
            messageImage.color = ChatManager.instance.privateChatOther;
        }

        messageText.text = messageString;

        AdjustHeight();
    }

    private void AdjustHeight() {
        // Rebuilds the text mesh so the preferred sizes reflect the text just assigned.
        messageText.ForceMeshUpdate();

        // A preferred width of 200 becomes 210; with maxW 180 it is cut to 180.
        textBackground.sizeDelta = new Vector2(Mathf.Min(messageText.preferredWidth + hBuffer, maxW), messageText.preferredHeight + buffer);

        // Only the height follows the text; the outer width is kept.
        messageBkg.sizeDelta = new Vector2(
            messageBkg.sizeDelta.x,
            messageText.preferredHeight + buffer + vertBufferForOwnerText);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if(copyButton != null) {
            copyButton.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if(copyButton != null) {
            copyButton.SetActive(false);
        }
    }

    public void OnCopyClicked() {
        GUIUtility.systemCopyBuffer = messageText.text;
        ToastManager.instance.showToast("Copied!");
    }
}
