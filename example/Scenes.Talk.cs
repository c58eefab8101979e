// The talk area's objects: the chat window (kept across the venue's scenes), the emoji bar and the confetti.
using System.Linq;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public static partial class Scenes
{
    /// <summary>
    /// Adds the talk objects to a venue's environment; the chat itself goes under a root canvas of
    /// its own rather than under env.
    /// </summary>
    static partial void BuildVenueTalk(Transform env)
    {
        BuildChat();

        var emoji = Obj("EmojiManager", env);
        emoji.AddComponent<Photon.Pun.PhotonView>();
        var emojis = emoji.AddComponent<EmojiManager>();
        // Three sprites carrying only names; their order fixes the index that each emoji button
        // passes to CreateMyEmoji.
        emojis.emojis = new[] { "Clap", "Heart", "Laugh" }.Select(n => new Sprite { name = n }).ToList();
        // One clip per sprite, built from the sprite list, so clip i has the same name as sprite
        // i.
        emojis.audioClips = emojis.emojis.Select(s => new AudioClip { name = s.name }).ToList();
        emojis.emojiPrefab = Engine.Prefab("Emoji", go =>
        {
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<AudioSource>();
            go.AddComponent<EmojiScript>();
        });
        emojis.emojiContainer = Obj("Emojis", env).transform;
        emojis.randomizePositions = true;
        emojis.randomBoundsRenderer = Child<MeshRenderer>("EmojiArea", env);
        // Centred at (0, 2, 20) and scaled 20 by 1 by 4, the same for every venue that runs this
        // method.
        emojis.randomBoundsRenderer.transform.position = new Vector3(0, 2, 20);
        emojis.randomBoundsRenderer.transform.localScale = new Vector3(20, 1, 4);
        var bar = Obj("EmojiBar", env);
        for (int i = 0; i < emojis.emojis.Count; i++)
        {
            // Copies the loop variable: all the lambdas share the one i, which ends at 3, so
            // without the copy every button would call CreateMyEmoji(3).
            int index = i;
            Button("Emoji" + emojis.emojis[i].name, bar.transform, () => emojis.CreateMyEmoji(index));
        }

        var confettiObj = Obj("Confetti", env);
        confettiObj.AddComponent<Photon.Pun.PhotonView>();
        var confetti = confettiObj.AddComponent<ConfettiManager>();
        confetti.confetti1 = Obj("Confetti1", confettiObj.transform);
        confetti.confetti2 = Obj("Confetti2", confettiObj.transform);
        confetti.confettiAudioSource = confettiObj.AddComponent<AudioSource>();
        // The confetti button goes on the emoji bar, after the emoji buttons.
        Button("ConfettiButton", bar.transform, confetti.DropConfetti);
    }

    /// <summary>The chat's canvas: a root object, since ChatManager keeps it across scene loads.</summary>
    static void BuildChat()
    {
        // Made with Root, so it also makes the event system and main camera if the scene has none
        // yet.
        var chat = Root("ChatCanvas").AddComponent<ChatManager>();
        chat.activeColor = new Color(0.2f, 0.6f, 1);
        chat.inactiveColor = Color.grey;
        chat.privateChatSelf = new Color(0.5f, 0.2f, 0.8f);
        chat.privateChatOther = new Color(0.8f, 0.3f, 0.6f);

        chat.chatCanvas = Obj("ChatWindow", chat.transform);
        // The click reads chat.newMsgAlert when it runs, so assigning that field just after this
        // call is early enough.
        chat.chatButton = Button("ChatButton", chat.chatCanvas.transform, () =>
        {
            chat.ShowMessagePanel(true);
            chat.ShowingChatWindow();
            chat.newMsgAlert.SetActive(false);
        });
        chat.newMsgAlert = Obj("NewMessageAlert", chat.chatButton.transform, false);

        // The message panel starts hidden; the chat button shows it and the close button hides it
        // again.
        chat.messagePanel = Obj("MessagePanel", chat.chatCanvas.transform, false);
        var panel = chat.messagePanel.transform;
        chat.messagePanel.AddComponent<ChatEnterExitDetector>();
        chat.headerImage = Child<Image>("ChatHeader", panel);
        chat.chatTitleText = Label("ChatTitle", panel);
        chat.chatStatusText = Label("ChatStatus", panel);
        Button("CloseChatButton", panel, () =>
        {
            chat.ShowMessagePanel(false);
            chat.CloseChat();
        });
        chat.messageContainer = Obj("Messages", panel).transform;

        chat.InputFieldChat = Input("ChatInput", panel);
        chat.InputFieldChat.onEndEdit.AddListener(_ => chat.OnEnterSend());
        // onSelect and onDeselect each get two listeners, one for ChatManager and one for the
        // typing component added below, and both run on each event.
        chat.InputFieldChat.onSelect.AddListener(_ => chat.OnInputFieldSelect());
        chat.InputFieldChat.onDeselect.AddListener(_ => chat.OnInputFieldDeselect());
        var typing = chat.InputFieldChat.gameObject.AddComponent<InputIsTypingScript>();
        chat.InputFieldChat.onSelect.AddListener(_ => typing.OnIFSelected());
        chat.InputFieldChat.onDeselect.AddListener(_ => typing.OnIFDeselected());
        chat.inputFieldBorder = Child<Image>("ChatInputBorder", chat.InputFieldChat.transform);
        var send = Button("SendButton", panel, chat.OnClickSend);
        // The Image is added to the object that Button made and becomes sendButtonImage.
        chat.sendButtonImage = send.gameObject.AddComponent<Image>();

        // The list and ChatManager hold references to each other.
        var list = Child<ChatPlayerListHelper>("ChatPlayerList", panel);
        list.myChatManager = chat;
        chat.myChatPlayerListHelper = list;
        var target = Button("ChatTargetButton", list.transform, list.ShowClicked);
        chat.dropupText = Label("ChatTargetText", target.transform);
        list.scrollViewContainer = Obj("PlayerListView", list.transform, false);
        list.scroller = Child<EnhancedScroller>("PlayerListScroller", list.scrollViewContainer.transform);
        // Engine.Prefab gives back a GameObject, so the cell view is fetched from it with
        // GetComponent.
        list.cellViewPrefab = Engine.Prefab("PlayerCell", go =>
            go.AddComponent<ChatPlayerListCellView>().someTextText = Label("PlayerName", go.transform)).GetComponent<ChatPlayerListCellView>();

        chat.myMessagePrefab = Engine.Prefab("MyMessage", go => MessageBubble(go, false));
        // Only the bubbles for other people's messages show the owner's name (ownerShown).
        chat.otherMessagePrefab = Engine.Prefab("OtherMessage", go => MessageBubble(go, true));
        chat.joinedLeftPrefab = Engine.Prefab("JoinedLeftMessage", go => go.AddComponent<TextMeshProUGUI>());
    }

    static void MessageBubble(GameObject go, bool ownerShown)
    {
        var message = go.AddComponent<MessageScript>();
        message.messageImage = go.AddComponent<ProceduralImage>();
        // The cast needs the object's transform to be a RectTransform; otherwise it throws
        // InvalidCastException.
        message.messageBkg = (RectTransform)go.transform;
        message.messageBkg.sizeDelta = new Vector2(260, 50);
        // Adding a RectTransform to a new object replaces its Transform; the 250 by 40 text area
        // sits inside the 260 by 50 bubble, which leaves 10 units spare in each dimension.
        message.textBackground = Obj("TextBackground", go.transform).AddComponent<RectTransform>();
        message.textBackground.sizeDelta = new Vector2(250, 40);
        message.ownerText = Label("OwnerText", go.transform);
        message.ownerText.gameObject.SetActive(ownerShown);
        message.messageText = Label("MessageText", message.textBackground);
        var copy = Button("CopyButton", go.transform, message.OnCopyClicked);
        // The copy button starts hidden.
        copy.gameObject.SetActive(false);
        message.copyButton = copy.gameObject;
    }
}
