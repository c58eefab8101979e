// Jobs C1-C3: chat, emoji and confetti.
using System.Linq;
using Photon.Chat;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Drives the venue's text chat, emoji reactions and confetti through clicks, typed text and
/// messages injected through ChatHost and PhotonServer, then asserts on the chat bubbles shown and
/// on the records those hosts keep of what went out. Chat tests start with OpenChat, which enters
/// the venue and waits for the chat button to become interactable before clicking it, so the panel
/// exists before Send types. Emoji tests read the master's CreateEmojisRPC broadcasts from
/// PhotonServer.sent, whose payload maps actor numbers to emoji indices, to check cooldown,
/// validation, the on-screen cap and master handover. The last test follows the single ChatManager
/// across a scene switch and checks that a new one replaces it after a return through staging.
/// </summary>
public class TalkTests : VenueTest
{
    static ChatManager Chat => ChatManager.instance;
    /// <summary>
    /// The chat user id is the nickname and the generated chat id joined by a comma, in the same
    /// form as the "Bob,b0b" ids used for remote senders, and sent messages are logged under it.
    /// </summary>
    static string Me => PhotonNetwork.NickName + "," + AppManager.instance.chatGeneratedID;
    static string Room => PhotonNetwork.CurrentRoom.Name;
    /// <summary>
    /// Passing true includes inactive bubbles, so the count covers every MessageScript under the
    /// container, read in child order with the oldest first.
    /// </summary>
    static MessageScript[] Bubbles => Chat.messageContainer.GetComponentsInChildren<MessageScript>(true);
    static TMP_InputField ChatInput => Find("ChatInput").GetComponent<TMP_InputField>();

    static void OpenChat()
    {
        EnterVenue();
        Until(() => Chat.chatButton.interactable);
        Click("ChatButton");
        // One frame after the click lets the panel respond before callers type into it.
        Engine.Step();
    }

    static void Send(string text)
    {
        Type("ChatInput", text);
        Click("SendButton");
    }

    /// <summary>
    /// Counts recorded outgoing RPCs by method name, whatever their target.
    /// </summary>
    static int SentCount(string method) => PhotonServer.sent.Count(r => r.method == method);

    [Fact]
    public void ChatMessageReachesTheRoomFiltered()
    {
        OpenChat();
        // The status line shows the room name, which is also the public channel that messages are
        // published to.
        Assert.Equal(Room, Chat.chatStatusText.text);
        Send("what the fuck");
        ChatHost.Publish("Bob,b0b", Room, "hi all");
        Until(() => Bubbles.Length == 2);
        // The sender's own message is censored, with four asterisks for four letters, and its
        // owner label is hidden.
        Assert.Equal(("what the ****", false), (Bubbles[0].messageText.text, Bubbles[0].ownerText.gameObject.activeSelf));
        Assert.Equal(("Bob:", "hi all"), (Bubbles[1].ownerText.text, Bubbles[1].messageText.text));
        // Log entries are (channel, sender, message) tuples, so the filtered text, not the typed
        // text, is what went out.
        Assert.Contains((Room, Me, (object)"what the ****"), ChatHost.log);
    }

    [Fact]
    public void EnterSendsWhileBlankAndUnfinishedLinesDoNot()
    {
        OpenChat();
        // A whitespace-only send publishes nothing, which the single log entry checked at the end
        // proves.
        Send("   ");
        var input = ChatInput;
        input.Select();
        Assert.True(AppManager.isTyping);
        // Focusing the input sets the global typing flag and switches the border to the active
        // colour.
        Assert.Equal(Chat.activeColor, Chat.inputFieldBorder.color);
        input.text = "half a thought";
        EventSystem.current.SetSelectedGameObject(null);   // focus leaves without Return
        input.Select();
        // Return on the refocused field sends the text left from before, then clears the field,
        // ends typing and restores the inactive border.
        Input.Press(KeyCode.Return);
        Engine.Step();
        Input.Release(KeyCode.Return);
        Assert.Equal("", input.text);
        Assert.False(AppManager.isTyping);
        Assert.Equal(Chat.inactiveColor, Chat.inputFieldBorder.color);
        // Exactly one message reached the log, because the blank send and the focus loss without
        // Return sent nothing.
        Assert.Equal(new[] { "half a thought" }, ChatHost.log.Select(l => (string)l.message));
    }

    [Fact]
    public void PrivateMessageIsLabelledForSenderAndReceiver()
    {
        OpenChat();
        ChatHost.Subscribe("Bob,b0b", "RollCall");
        // The 1.5 seconds give the chat time to notice Bob on RollCall so that he can be picked as
        // Cell 1 in the recipient list.
        Engine.Run(1.5f);
        Click("ChatTargetButton");
        Click("Cell 1");
        Assert.Equal(("Private Chat", "Bob"), (Chat.chatTitleText.text, Chat.dropupText.text));
        Send("psst");
        ChatHost.SendPrivate("Bob,b0b", Me, "hey");
        Until(() => Bubbles.Length == 2);
        // The sender's own private bubble shows a "To Bob:" label and the privateChatSelf colour,
        // while the received one is labelled "(Private)" in privateChatOther.
        Assert.Equal(("To Bob:", "psst", Chat.privateChatSelf), (Bubbles[0].ownerText.text, Bubbles[0].messageText.text, Bubbles[0].messageImage.color));
        Assert.True(Bubbles[0].ownerText.gameObject.activeSelf);
        Assert.Equal(("(Private) Bob:", "hey", Chat.privateChatOther), (Bubbles[1].ownerText.text, Bubbles[1].messageText.text, Bubbles[1].messageImage.color));
        // The private channel name is the sender id, a colon, then the recipient id.
        Assert.Equal((Me + ":Bob,b0b", Me, (object)"psst"), ChatHost.log[0]);

        ChatHost.Unsubscribe("Bob,b0b", "RollCall");   // the recipient went offline
        Engine.Run(1.5f);
        Send("anyone?");
        // With the chosen recipient gone, sending only shows a toast, and the log stays at the two
        // private messages already exchanged.
        Assert.Equal("Select a chat recipient", Toast);
        Assert.Equal(2, ChatHost.log.Count);
    }

    [Fact]
    public void ChatKeepsTheLastHundredMessages()
    {
        OpenChat();
        // 105 messages against a limit of 100 drop the first five, which leaves m6 as the oldest
        // bubble.
        for (int i = 1; i <= 105; i++) ChatHost.Publish("Bob,b0b", Room, "m" + i);
        Until(() => Bubbles.Any(b => b.messageText.text == "m105"));
        // Unity destroys objects at the end of a frame, so one more step is needed before
        // childCount reflects the removals.
        Engine.Step();
        Assert.Equal(100, Chat.messageContainer.childCount);
        Assert.Equal("m6", Bubbles[0].messageText.text);
    }

    [Fact]
    public void DisconnectingTheChatCallsBack()
    {
        OpenChat();
        bool disconnected = false;
        Chat.DisconnectChat(() => disconnected = true);
        // The test passes only if DisconnectChat eventually invokes the callback it was given.
        Until(() => disconnected, 5);
    }

    [Fact]
    public void LeavingTheChatPanelEndsTyping()
    {
        OpenChat();
        var panel = Find("MessagePanel");
        // Entering the panel and focusing the input set both the typing and mouse-busy flags, and
        // exiting the panel clears both and drops focus.
        panel.GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData());
        ChatInput.Select();
        Assert.True(AppManager.isTyping && AppManager.mouseBusy);
        panel.GetComponent<IPointerExitHandler>().OnPointerExit(new PointerEventData());
        Assert.False(AppManager.isTyping || AppManager.mouseBusy || ChatInput.isFocused);
    }

    static EmojiManager Emojis => Object.FindObjectOfType<EmojiManager>();
    /// <summary>
    /// Each payload maps an actor number to a short[] of emoji indices for one batching period.
    /// </summary>
    static Hashtable[] Batches => PhotonServer.sent.Where(r => r.method == "CreateEmojisRPC" && r.target == RpcTarget.All).Select(r => (Hashtable)r.args[0]).ToArray();
    /// <summary>
    /// Gives the player's indices from the latest batch that mentions them, or null if no batch
    /// ever did.
    /// </summary>
    static short[] Batched(Photon.Realtime.Player p) => Batches.LastOrDefault(b => b.ContainsKey(p.ActorNumber))?[p.ActorNumber] as short[];

    [Fact]
    public void EmojiReachesTheRoom()
    {
        EnterVenue();
        var bob = PhotonServer.AddRemotePlayer(null, "Bob");
        Click("EmojiHeart");
        // The clicked emoji shows locally at once, before any batch comes back.
        Assert.Single(Emojis.emojiContainer.GetComponentsInChildren<EmojiScript>());
        // Bob asks the master, the local client here, for emoji index 2.
        PhotonServer.Rpc(bob, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 2 });
        Until(() => Batched(bob) != null);
        Assert.Equal(new short[] { 1 }, Batched(PhotonNetwork.LocalPlayer));
        Assert.Equal(new short[] { 2 }, Batched(bob));
        Until(() => Emojis.emojiContainer.childCount == 2);
        var bobs = Emojis.emojiContainer.GetChild(1).GetComponent<SpriteRenderer>();
        // Index 2 is drawn with the sprite named Laugh.
        Assert.Equal("Laugh", bobs.sprite.name);
        // Bob's emoji floats 1.5 units above a visible crowd member.
        Assert.Contains(StaticCrowdManager.instance.crowdMembers, m => m.activeSelf && m.transform.position + Vector3.up * 1.5f == bobs.transform.position);
        // After 7 seconds every shown emoji has been removed.
        Engine.Run(7);
        Assert.Equal(0, Emojis.emojiContainer.childCount);
    }

    [Fact]
    public void EmojiCooldownCapAndMasterBatching()
    {
        EnterVenue();
        var bob = PhotonServer.AddRemotePlayer(null, "Bob");
        var cara = PhotonServer.AddRemotePlayer(null, "Cara");
        Click("EmojiHeart");
        Click("EmojiClap");   // still cooling down
        // Only the first click produced a request.
        Assert.Equal(1, SentCount("TakeMyEmojiRequest"));
        PhotonServer.Rpc(bob, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 0 });
        PhotonServer.Rpc(bob, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 2 });
        PhotonServer.Rpc(cara, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 7 });   // no such emoji
        Until(() => Batched(bob) != null);
        Assert.Equal(new short[] { 2 }, Batched(bob));   // one per player and period: the last
        Assert.Null(Batched(cara));
        int sent = Batches.Length;
        Engine.Run(6.5f);
        Assert.Equal(sent, Batches.Length);   // nothing asked, nothing sent
        Assert.Equal(0, Emojis.emojiContainer.childCount);

        // A cap of 2 limits how many emojis show at once, so the local click plus two remote
        // requests leaves one remote emoji unshown.
        Emojis.capValue = 2;
        Click("EmojiClap");
        PhotonServer.Rpc(bob, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 0 });
        PhotonServer.Rpc(cara, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 1 });
        Engine.Run(2);
        Assert.Equal(2, Emojis.emojiContainer.childCount);   // our own and one of the two others

        // Once Bob is master, local requests go to him and this client no longer broadcasts
        // batches, so Cara's request adds none.
        PhotonNetwork.SetMasterClient(bob);
        Engine.Run(1);
        sent = Batches.Length;
        Click("EmojiHeart");
        Assert.Equal(bob, PhotonServer.sent.Last().to);
        PhotonServer.Rpc(cara, Emojis.photonView, "TakeMyEmojiRequest", 0, new short[] { 1 });
        Engine.Run(3);
        Assert.Equal(sent, Batches.Length);
    }

    [Fact]
    public void AdminDropsConfettiForTheRoom()
    {
        // Entering with a key argument makes the local visitor an admin.
        EnterVenue("ADMIN-KEY-1");
        var confetti = Object.FindObjectOfType<ConfettiManager>();
        Click("ConfettiButton");
        Click("ConfettiButton");
        // A second click straight after the first sends nothing more, and the one RPC goes to
        // every client.
        Assert.Equal(1, SentCount("DropConfettiRPC"));
        Assert.Equal(RpcTarget.All, PhotonServer.sent.Last().target);
        Assert.True(confetti.confetti1.activeSelf && confetti.confetti2.activeSelf);
        // Both confetti objects show locally, and after 7.5 seconds the first is hidden again.
        Engine.Run(7.5f);
        Assert.False(confetti.confetti1.activeSelf);
    }

    [Fact]
    public void ConfettiIsForAdminsOnly()
    {
        EnterVenue();
        var sam = PhotonServer.AddRemotePlayer(null, "Sam");
        var confetti = Object.FindObjectOfType<ConfettiManager>();
        Click("ConfettiButton");
        // A non-admin click sends nothing, yet confetti from another player's RPC still shows.
        Assert.Equal(0, SentCount("DropConfettiRPC"));
        PhotonServer.Rpc(sam, confetti.photonView, "DropConfettiRPC", 0);
        Until(() => confetti.confetti1.activeSelf);
    }

    [Fact]
    public void ChatFollowsTheVisitorAcrossScenes()
    {
        OpenChat();
        var chat = Chat;
        Find("HallSign").SendMessage("OnMouseUp");   // a switch of space: the sign to the hall
        Until(() => ActiveScene == Scenes.Hall && Chat.chatStatusText.text == "Hall 1" && Chat.chatButton.interactable);
        Assert.Same(chat, Chat);
        // The same ChatManager instance survived the scene change, and no duplicate was created.
        Assert.Single(Object.FindObjectsOfType<ChatManager>());
        Click("ChatButton");
        Engine.Step();
        Send("hello again");
        // A message on the previous room's channel must not appear, and the 2-second run gives it
        // time to arrive if it would.
        ChatHost.Publish("Bob,b0b", "MainCourtDemo 1", "left behind");
        Until(() => Bubbles.Length == 1);
        Engine.Run(2);
        Assert.Equal("hello again", Bubbles.Single().messageText.text);

        Click("BackButton");
        Until(() => ActiveScene == "StagingScene");
        Engine.Step();
        // In staging the chat manager is gone, and re-entering the venue creates a fresh one.
        Assert.Null(Chat);
        Click("GoButton");
        Until(() => ActiveScene == Scenes.Venue && Chat != null && Chat.chatButton.interactable);
        Assert.NotSame(chat, Chat);
    }
}
