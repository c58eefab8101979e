/*
 * Runs a Photon Chat session for the current Photon room and shows its messages as prefab
 * instances in a scrolling container. Start connects a ChatClient and starts ServiceSlow, which
 * pumps the client every frame while chatIsShown is true and once a real-time second otherwise.
 * OnConnected then subscribes to a shared roll-call channel and to a channel named after the room,
 * and OnSubscribed makes the room channel current. The roll-call subscriber list supplies
 * private-chat recipients. A full scene load into a different room unsubscribes the old channel
 * and joins the new one after a one-second delay.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Crosstales.BWF;
using Crosstales.BWF.Model.Enum;
using ExitGames.Client.Photon;
using TMPro;
using Unity.RemoteConfig;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Chat;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class ChatManager : MonoBehaviour, IChatClientListener
{
    /// <summary>
    /// Awake keeps the first instance and destroys later copies, and Deactivate with alsoDestroy
    /// clears this field.
    /// </summary>
    public static ChatManager instance;

    public Button chatButton;
    public GameObject newMsgAlert;

    public GameObject chatCanvas;
    public GameObject messagePanel;
    

    [Header("Text Refs")]
    public TMP_InputField InputFieldChat;
    public TextMeshProUGUI chatTitleText;
    public TextMeshProUGUI chatStatusText;


    [Header("Prefab and Container")]
    // Public Refs
    public GameObject myMessagePrefab; // To make it yours
    public GameObject otherMessagePrefab;
    public GameObject joinedLeftPrefab;
    public Transform messageContainer;

    [Header("Indicator")]
    public Image inputFieldBorder;
    public Color activeColor;
    public Color inactiveColor;

    [Header("Private Chat Color")]
    public Color privateChatOther;
    public Color privateChatSelf;

    #region Private Fields

    /// <summary>
    /// Set only by ShowChannel once the client holds the channel; public sends go here, and
    /// OnGetMessages drops messages from any other channel.
    /// </summary>
    private string currentChannelName;
    /// <summary>
    /// Full user string of the private recipient, in the same name,id form as myUserName; it is
    /// null in group chat and becomes "noone" when the chosen recipient drops out of roll call.
    /// </summary>
    private string targetPrivateChannel;
    private bool doingPrivateChat;
    /// <summary>
    /// Every client joins this channel with PublishSubscribers on, so its subscriber list serves as
    /// the list of online chat users.
    /// </summary>
    private string rollCallName = "RollCall";
    private ChannelCreationOptions myChannelOptions;
    private ChatChannel rollCallChannel;
    /// <summary>
    /// Buffer handed out by GetRollCall; it stays empty while the roll-call channel is unknown.
    /// </summary>
    private List<string> roll = new List<string>();
    #endregion

    #region Private Fields
    /// <summary>
    /// Empty until SubscribeToPhotonRoom runs, and while it is empty OnSceneLoaded does not
    /// resubscribe.
    /// </summary>
    private string cachedPhotonRoomName = "";

    #endregion

    #region Public Fields

    public ChatClient chatClient;
    /// <summary>
    /// Set in Activate as nickname, comma, generated id; whole sender strings are compared with it
    /// to spot own messages, and the part before the comma is the name shown.
    /// </summary>
    private string myUserName { get; set; }

    #endregion

    #region Public Methods

    [Header("Private Mode UI refs")]
    public TextMeshProUGUI dropupText;  //The textfield in the dropdown health popup
    public Image headerImage;
    public Image sendButtonImage;
    public ChatPlayerListHelper myChatPlayerListHelper;

    private void Awake()
    {
        
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);

        // When remote config or the app forces single-player mode, the chat object is destroyed as
        // well.
        if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode)
        {
            Destroy(gameObject);
        }
    }
    IEnumerator serviceCoroutine;

    protected internal AppSettings chatAppSettings;

    private EventSystem eventSystem;

    /// <summary>
    /// Resubscribes only on a non-additive load, while connected, inside a room, after a room was
    /// cached, once the scene references exist, and when the room name differs. For example, moving
    /// from room A to room B unsubscribes A's channel, resets the panel and button, and subscribes
    /// to B after one second.
    /// </summary>
    private void OnSceneLoaded(Scene s, LoadSceneMode m)
    {
        if (m == LoadSceneMode.Additive)
            return;

        //Two Common cases of subscribing to bad rooms - restarting the game, or getting disconnected from the game

        //catch when not in PUN - ie before getting into the game , but after coming through login screen
        if (!PhotonNetwork.IsConnected)
            return;
        
        //catch when disconnected
        if (PhotonNetwork.CurrentRoom == null)
            return;

        //possibly this is the game coming up from a restart.

        //didn't have a room to begin with
        if (string.IsNullOrEmpty(cachedPhotonRoomName))
            return;
            
        //don't do anything meaningless until EnvSceneReferences calls us
        if (!EnvSceneReferences.instance)
            return;

        //subscribing to the already joined room
        if (cachedPhotonRoomName.Equals(PhotonNetwork.CurrentRoom.Name))
            return;

        // Only the live singleton reacts; currentChannelName still names the old room's channel at
        // this point, so that channel is the one unsubscribed.
        if (instance != this)
            return;

        //Initial conditions
        if (chatClient != null)
            chatClient.Unsubscribe(new []{ currentChannelName});
        ShowMessagePanel(false);
        newMsgAlert.SetActive(false);
        chatButton.interactable = false;
        // True makes ServiceSlow pump every frame until OnSubscribed clears it, so the subscribe
        // reply is handled without the one-second wait.
        chatIsShown = true;

        
        eventSystem = EventSystem.current;

        StartCoroutine(RestartWithDelay());
    }

    /// <summary>
    /// Waits one real-time second, unaffected by timeScale, then reads the current event system
    /// again and subscribes to the new room.
    /// </summary>
    IEnumerator RestartWithDelay()
    {
        yield return new WaitForSecondsRealtime(1);

        eventSystem = EventSystem.current;
        SubscribeToPhotonRoom();
    }

    void Start()
    {
        // PublishSubscribers makes the server send subscriber lists, which GetRollCall and the
        // private-recipient checks read from the roll-call channel.
        myChannelOptions = new ChannelCreationOptions() { PublishSubscribers = true};
        eventSystem = EventSystem.current;
        ShowMessagePanel(false);
        newMsgAlert.SetActive(false);
        chatButton.interactable = false;
        chatIsShown = true;

        //first step is to connect and then we wait until the chat is connected until finishing the init.

        Activate();
        // Added here and removed in OnDestroy.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public void HideChat()
    {
        ShowMessagePanel(false);
        ShowChatCanvas(false);
        newMsgAlert.SetActive(false);
    }

    /// <summary>
    /// Must run before Connect, since it builds myUserName and reads the app settings Connect uses.
    /// Each call starts another ServiceSlow loop, and serviceCoroutine keeps only the newest for
    /// Deactivate to stop.
    /// </summary>
    public void Activate()
    {
        chatButton.interactable = false;
        newMsgAlert.SetActive(false);
        ClearMessages();
        // For nickname Sam and id 7 this gives "Sam,7".
        myUserName = PhotonNetwork.NickName + "," + AppManager.instance.chatGeneratedID;
        chatAppSettings = PhotonNetwork.PhotonServerSettings.AppSettings;
        
        Connect();
        serviceCoroutine = ServiceSlow();
        StartCoroutine(serviceCoroutine);
    }

    public void Connect()
    {
        chatClient = new ChatClient(this);
        chatClient.MessageLimit = 1;  //Photon chat uses default queue size 100
        chatClient.UseBackgroundWorkerForSending = true;
        chatClient.ChatRegion="ASIA";
        // myUserName is the user id, so other clients see it as the sender and in roll call.
        chatClient.Connect(chatAppSettings.AppIdChat, "1.0", new AuthenticationValues(myUserName));
    }

    /// <summary>
    /// Unsubscribes public channels, disconnects and stops the service loop; with alsoDestroy it
    /// also clears the singleton and drops every Inspector reference before destroying the object.
    /// </summary>
    public void Deactivate(bool alsoDestroy=false)
    {
        UnsubscribeExisting();
        if (chatClient != null)
        {
            chatClient.Disconnect(ChatDisconnectCause.CustomAuthenticationFailed);
        }
        if (serviceCoroutine != null)
            StopCoroutine(serviceCoroutine);

        if (alsoDestroy)
        {
            instance = null;
            NullMyReferences();
            Destroy(gameObject);  //This is so hackish
        }

    }

    //Show the full chat screen
    public void ShowChatCanvas(bool state)
    {
        chatCanvas.SetActive(state);
    }
    //This is just the messages panel that slides down
    public void ShowMessagePanel(bool state)
    {
        // Unity's null check also skips a panel that has been destroyed or nulled by
        // NullMyReferences.
        if (messagePanel)
        {
            messagePanel.SetActive(state);
        }
    }

    public void ResetChat()
    {
        ShowMessagePanel(false);
        ShowChatCanvas(true);
        newMsgAlert.SetActive(false);
        UnsubscribeExisting();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so removing children inside this loop does not
    /// change what it iterates.
    /// </summary>
    private void ClearMessages()
    {
        foreach (Transform t in messageContainer)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Service sends queued operations and fires the listener callbacks on this thread, so messages
    /// appear only when it runs. A hidden window therefore shows new messages up to one second
    /// late.
    /// </summary>
    IEnumerator ServiceSlow()
    {
        while (true)
        {
            if (chatClient != null)
                chatClient.Service();
            if (chatIsShown)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSecondsRealtime(1f);
            }
        }
    }

    private void NullMyReferences()
    {
        chatButton = null;
        newMsgAlert = null;
        chatCanvas = null;
        messagePanel = null;
    
        chatClient = null;

        InputFieldChat = null;
        chatTitleText = null;
        chatStatusText = null;


        myMessagePrefab= null;
        otherMessagePrefab= null;
        joinedLeftPrefab= null;
        messageContainer = null;

        inputFieldBorder = null;

        dropupText=null;
        headerImage=null;
        sendButtonImage = null;
        myChatPlayerListHelper = null;
}

    /// <summary>
    /// Copies that are not the live instance drop their references here; the live one does so only
    /// through Deactivate with alsoDestroy.
    /// </summary>
    public void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (instance != this)
        {
            NullMyReferences();
        }

    }

    public void OnApplicationQuit()
    {
        //We have our own pause events that are triggered there.
        Deactivate();
        // Deactivate unsubscribes and disconnects before this halts the service loop and any
        // pending restart.
        StopAllCoroutines();
    }

    /// <summary>
    /// Sends only while Return or keypad Enter is held. A private recipient missing from roll call
    /// is replaced by the placeholder and the send is refused.
    /// </summary>
    public void OnEnterSend()
    {

        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
        {
            if (doingPrivateChat && !rollCallChannel.Subscribers.Contains(targetPrivateChannel))
            {
                dropupText.text = noChatTargetString;
                targetPrivateChannel = "noone";
                ToastManager.instance.showToast("Select a chat recipient");
                return;
            }
            // The line is trimmed and, when the word filter exists, bad words are masked with its
            // English rules; an empty result is dropped by SendChatMessage.
            var line = InputFieldChat.text.Trim();
            if (BWFManager.Instance)
                line = BWFManager.Instance.ReplaceAll(line, ManagerMask.BadWord, "english");
            SendChatMessage(line);
            InputFieldChat.text = "";
            // Selecting this object takes the selection away from the input field.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>
    /// Mutes push-to-talk if present, sets the shared typing flag and highlights the border;
    /// OnInputFieldDeselect clears the flag and the highlight.
    /// </summary>
    public void OnInputFieldSelect()
    {
        if (PTTScript.instance)
            PTTScript.instance.Mute();

        AppManager.isTyping = true;

        inputFieldBorder.color = activeColor;
    }
    public void OnInputFieldDeselect()
    {
        inputFieldBorder.color = inactiveColor;
        AppManager.isTyping = false;
    }

    /// <summary>
    /// Same checks and filtering as OnEnterSend without the key test, and selection is left on the
    /// field.
    /// </summary>
    public void OnClickSend()
    {
        if (InputFieldChat != null)
        {

            if (doingPrivateChat && !rollCallChannel.Subscribers.Contains(targetPrivateChannel))
            {
                dropupText.text = noChatTargetString;
                targetPrivateChannel = "noone";
                ToastManager.instance.showToast("Select a chat recipient");
                return;
            }
            var line = InputFieldChat.text.Trim();
            if (BWFManager.Instance)
                line = BWFManager.Instance.ReplaceAll(line, ManagerMask.BadWord, "english");

            SendChatMessage(line);
            InputFieldChat.text = "";
        }
    }

    /// <summary>
    /// Whitespace-only lines are dropped; other text goes privately to targetPrivateChannel or
    /// publicly to currentChannelName.
    /// </summary>
    private void SendChatMessage(string inputLine)
    {
        if (string.IsNullOrEmpty(inputLine.Trim()))
        {
            return;
        }

        if (doingPrivateChat)
        {
            SendPrivateMessage(targetPrivateChannel, inputLine);
        }
        else
            chatClient.PublishMessage(currentChannelName, inputLine);
    }

    /// <summary>
    /// Roll call is a public channel too, so it is left as well. Each Unsubscribe only sends a
    /// request, and channels leave PublicChannels when the reply is serviced, so the loop does not
    /// alter the dictionary it walks.
    /// </summary>
    private void UnsubscribeExisting()
    {
        if (chatClient == null)
            return;
        foreach (KeyValuePair<string,ChatChannel> kp in chatClient.PublicChannels)
        {
            chatClient.Unsubscribe(new [] { kp.Key });
        }
    }
    /// <summary>
    /// The room name becomes the chat channel name, so every player in one Photon room shares one
    /// channel.
    /// </summary>
    public void SubscribeToPhotonRoom()
    {

        if (PhotonNetwork.CurrentRoom == null)                 //At this point we do not know if lobby or game room
                //when it is the game room, I need to know the bloody room name.
                
            return;
        cachedPhotonRoomName = PhotonNetwork.CurrentRoom.Name;  //So we cache it.
        chatClient.Subscribe(new string[] { cachedPhotonRoomName });
     
    }

    #endregion

    #region Photon Callbacks

    
    /// <summary>
    /// Both subscriptions are requested here, and each reply arrives on its own in OnSubscribed.
    /// </summary>
    public void OnConnected()
    {
        chatClient.Subscribe(rollCallName, 0 , -1, myChannelOptions);
        SubscribeToPhotonRoom();
    }

    /// <summary>
    /// Set by DisconnectChat; OnDisconnected runs the pending callback only when this is true.
    /// </summary>
    private bool manualChatDisconnect;
    public Action OnManualChatDisconnected;
    /// <summary>
    /// Hides the chat on every disconnect; a pending callback runs at most once and is then
    /// cleared.
    /// </summary>
    public void OnDisconnected()

    {
        HideChat();
        if (manualChatDisconnect)
        {
            OnManualChatDisconnected?.Invoke();
            OnManualChatDisconnected=null;
        }
    }

    /// <summary>
    /// Each Subscribe here names one channel, so a reply with more or fewer is shown as a toast and
    /// ignored. Roll call only stores its channel object, while any other channel becomes the shown
    /// chat.
    /// </summary>
    public void OnSubscribed(string[] channels, bool[] results)
    {

        if (channels.Length != 1)
        {
            ToastManager.instance.showToast("Subscribed to not 1 channel! " + channels.Length);
            return;
        }

        //Catch the special rollCall channel
        if (rollCallName.Equals(channels[0]))
        {
            if (!chatClient.TryGetChannel(rollCallName, out rollCallChannel))
                GARRANEXDebug.LogError("Error getting rollcall channel");
            return;
        }

        chatButton.interactable = true;
        ShowChannel(channels[0]);
        // After the channel is shown, ServiceSlow drops back to once a second until
        // ShowingChatWindow sets this again.
        chatIsShown = false;
    }

    #endregion

    public void OnUnsubscribed(string[] channels)
    {
    }

    /// <summary>
    /// If the client does not yet hold the channel, it subscribes and returns, and OnSubscribed
    /// calls back in once it does. A found channel becomes current, resets the target to group chat
    /// and posts a local joined line.
    /// </summary>
    public void ShowChannel(string channelName)
    {

        if (string.IsNullOrEmpty(channelName.Trim()))
        {
            return;
        }

        ChatChannel channel = null;
        bool found = chatClient.TryGetChannel(channelName, out channel);
        if (!found)
        {
            chatClient.Subscribe(new string[] { channelName });
            return;
        }

        currentChannelName = channelName;
        SetChatTarget("Everyone");


        ShowChatCanvas(true);
        chatButton.interactable = true;

        string friendlyName = channelName;
        chatTitleText.text = "Group Chat";

        // Use to make it invisible forced channel to the player.
        if (EnvSceneReferences.instance && !string.IsNullOrEmpty(EnvSceneReferences.instance.chatChannelNameForced)  && !Debug.isDebugBuild && !AppManager.instance.garranexOnly && EnvSceneReferences.instance.forceChatChannelName)
        {
            friendlyName = EnvSceneReferences.instance.chatChannelNameForced;
        }

        chatStatusText.text = friendlyName;

        GameObject em = Instantiate(joinedLeftPrefab);
        em.GetComponent<TextMeshProUGUI>().text = "-- You joined " + friendlyName + " --";
        em.transform.SetParent(messageContainer, false);
    }

    /// <summary>
    /// Texts equal to \joined or \left become system lines; any other text becomes a bubble, own or
    /// other by exact match with myUserName. For sender "Sam,7" and "\joined", the line reads "Sam
    /// joined the chat!", or "Welcome Sam!" when 7 is the local Photon user id.
    /// </summary>
    private void CreateAddMessage(string user, string message)
    {
        string[] senderValues = user.Split(',');

        newMsgAlert.SetActive(true);

        if (message[0].Equals('\\'))
        {
            if (message.Equals("\\joined"))
            {
                GameObject em = Instantiate(joinedLeftPrefab);
                if (senderValues[1] == PhotonNetwork.LocalPlayer.UserId)
                {
                    em.GetComponent<TextMeshProUGUI>().text = "Welcome " + senderValues[0] + "!";
                }
                else
                {
                    em.GetComponent<TextMeshProUGUI>().text = senderValues[0] + " joined the chat!";
                }

                em.transform.SetParent(messageContainer, false);
                return;
            } 
            else if (message.Equals("\\left"))
            {
                GameObject em = Instantiate(joinedLeftPrefab);
                em.GetComponent<TextMeshProUGUI>().text = senderValues[0] + " left the chat.";
                em.transform.SetParent(messageContainer, false);
                return;
            } 
        }

        if (user != null && myUserName.Equals(user))
        {
            GameObject thisMessage = Instantiate(myMessagePrefab);
            thisMessage.GetComponent<MessageScript>().SetMessage(message);
            thisMessage.transform.SetParent(messageContainer, false);
        } 
        else
        {
            GameObject thisMessage = Instantiate(otherMessagePrefab);
            thisMessage.GetComponent<MessageScript>().SetMessage(senderValues[0], message);
            thisMessage.transform.SetParent(messageContainer, false);
        }

        DeleteLastMaybe();
    }
    
    /// <summary>
    /// The recipient name is the text after the colon in channelID up to its first comma; for
    /// "Sam,7:Kim,9" that is "Kim". Own messages show that recipient, and others show the sender's
    /// name.
    /// </summary>
    private void CreateAddMessagePrivate(string sender, string message, string channelID)
    {
        string[] senderValues = sender.Split(',');
        string[] targetValues = channelID.Split(':')[1].Split(',');
        newMsgAlert.SetActive(true);

        if (sender != null && myUserName.Equals(sender))
        {
            GameObject thisMessage = Instantiate(myMessagePrefab);
            thisMessage.GetComponent<MessageScript>().SetMessagePrivate(message, null,targetValues[0]);
            thisMessage.transform.SetParent(messageContainer, false);
        } 
        else
        {
            GameObject thisMessage = Instantiate(otherMessagePrefab);
            thisMessage.GetComponent<MessageScript>().SetMessagePrivate(message, senderValues[0], null);
            thisMessage.transform.SetParent(messageContainer, false);
        }

        DeleteLastMaybe();
    }

    /// <summary>
    /// senders and messages are parallel arrays, and messages from roll call or any other
    /// non-current channel never appear.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        if (channelName.Equals(currentChannelName))
        {
            for (int i = 0; i < messages.Length; i++)
            {
                CreateAddMessage(senders[i], messages[i].ToString());
            }
        }
    }

    /// <summary>
    /// Runs after each bubble, so adding a 101st child removes the oldest at index 0.
    /// DestroyImmediate updates childCount at once, so the next check sees 100.
    /// </summary>
    private void DeleteLastMaybe()
    {
        if (messageContainer.childCount > 100)
        {
            DestroyImmediate(messageContainer.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Empty text is ignored; the recipient is the full name,id user string.
    /// </summary>
    public void SendPrivateMessage(string thisUserName, string thisMessage)
    {
        if (string.IsNullOrEmpty(thisMessage.Trim()))
        {
            return;
        }
        chatClient.SendPrivateMessage(thisUserName, thisMessage, true, false);

    }

    /// <summary>
    /// Own sent private messages also arrive here, which is why CreateAddMessagePrivate checks
    /// whether the sender is this user.
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        CreateAddMessagePrivate(sender, message.ToString(), channelName);
    }

    /// <summary>
    /// The callback runs at once: Deactivate stops the service loop, so OnDisconnected would not come.
    /// </summary>
    public void DisconnectChat(Action callback=null,bool alsoDestroy = false)
    {
        manualChatDisconnect = true;
        OnManualChatDisconnected = callback;
        
        if (chatClient!=null)
        {
            Deactivate(alsoDestroy);
        }
        // Runs whether or not a client existed, then is cleared so a later OnDisconnected cannot
        // run it again.
        OnManualChatDisconnected?.Invoke();
        OnManualChatDisconnected=null;
    }

    /// <summary>
    /// Picks ServiceSlow's pace: every frame when true, once per real-time second when false.
    /// </summary>
    private bool chatIsShown;

    /// <summary>
    /// Also services once right away, so pending messages show without waiting for the slow loop.
    /// </summary>
    public void ShowingChatWindow()
    {

        chatIsShown = true;
        if (chatClient != null)
        {
            chatClient.Service();
        }
    }

    /// <summary>
    /// Clears the shared typing and mouse flags and returns the service loop to its slow pace.
    /// </summary>
    public void CloseChat()
    {
        
        chatIsShown = false;
        AppManager.isTyping = false;
        AppManager.mouseBusy = false;
    }

    public void DebugReturn(DebugLevel level, string message)
    {
        if (level == DebugLevel.ERROR)
        {
        }
    }

    public void OnUserSubscribed(string channel, string user)
    {
    }

    public void OnUserUnsubscribed(string channel, string user)
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }

    /// <summary>
    /// Returns the roll-call subscribers except this user, in default string order. With
    /// subscribers "Kim,9", "Sam,7" and "Ann,3" and local user "Sam,7", the result is "Ann,3",
    /// "Kim,9".
    /// </summary>
    public List<string> GetRollCall()
    {
        roll.Clear();
        if(rollCallChannel !=null)
        {
            roll = rollCallChannel.Subscribers.ToList<string>();
            if (roll.Contains(myUserName))
                roll.Remove(myUserName);
            roll.Sort();
        }
            return roll;
    }

    /// <summary>
    /// Shown in the drop-up when the chosen recipient is no longer in roll call.
    /// </summary>
    string noChatTargetString =" - - - - ";

    /// <summary>
    /// "Everyone" returns to group chat and clears the target. Any other id becomes the private
    /// recipient, the header and send button take the private color, and the drop-up shows the part
    /// before the comma.
    /// </summary>
    public void SetChatTarget(string userID)
    { 
        if (userID.Equals("Everyone"))
        {
            doingPrivateChat = false;
            targetPrivateChannel = null;
            chatTitleText.text = "Group Chat";
            headerImage.color = activeColor;
            sendButtonImage.color = activeColor;
            dropupText.text = "Everyone";
            return;
        }
        targetPrivateChannel = userID;
        doingPrivateChat = true;
        chatTitleText.text = "Private Chat";
        headerImage.color = privateChatSelf;
        sendButtonImage.color = privateChatSelf;

        string[] senderValues = userID.Split(',');
        dropupText.text = senderValues[0];
    }
}
