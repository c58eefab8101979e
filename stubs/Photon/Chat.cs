// Stand-in for Photon Chat: ChatClient and its listener, channels, and the in-process chat server with the host's
// API to play other chat users. What the server sends a client waits for that client's next Service() call.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Chat
{
    public enum ChatState { ConnectedToFrontEnd, Disconnected }
    public enum ChatDisconnectCause { CustomAuthenticationFailed }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class ChannelCreationOptions
    {
        public bool PublishSubscribers { get; set; }
    }

    public class ChatChannel
    {
        public readonly HashSet<string> Subscribers = new HashSet<string>();
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
        void OnUserSubscribed(string channel, string user);
        void OnUserUnsubscribed(string channel, string user);
    }

    public class ChatClient
    {
        internal readonly IChatClientListener listener;
        internal readonly List<(int frame, Action action)> incoming = new List<(int, Action)>();
        internal string userId;
        bool connected;

        /// <summary>
        /// MessageLimit and UseBackgroundWorkerForSending are only stored. Nothing here limits how
        /// many messages a channel keeps, because channels keep no messages at all.
        /// </summary>
        public int MessageLimit { get; set; }
        public bool UseBackgroundWorkerForSending { get; set; }
        public string ChatRegion { get; set; }
        public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();

        public ChatClient(IChatClientListener listener) { this.listener = listener; }

        /// <summary>
        /// The app id, the app version and ChatRegion are ignored. The state goes straight to
        /// ConnectedToFrontEnd, unlike Photon Chat, which first passes through name-server and
        /// authentication states and can fail to connect.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (connected) return false;
            userId = authValues?.UserId ?? Guid.NewGuid().ToString();
            connected = true;
            ChatHost.clients.Add(this);
            Deliver(() =>
            {
                listener.OnChatStateChange(ChatState.ConnectedToFrontEnd);
                listener.OnConnected();
            });
            return true;
        }

        /// <summary>Delivers to the listener what the server sent before this frame.</summary>
        public void Service()
        {
            var due = incoming.Where(i => i.frame < Time.frameCount).ToList();
            incoming.RemoveRange(0, due.Count);
            foreach (var item in due) item.action();
        }

        public bool Subscribe(string[] channels) => Subscribe(channels, null);

        /// <summary>
        /// lastMsgId and messagesFromHistory are ignored, so no channel history is replayed on
        /// subscribe as Photon Chat can do. Only messages published after subscribing arrive.
        /// </summary>
        public bool Subscribe(string channel, int lastMsgId = 0, int messagesFromHistory = -1, ChannelCreationOptions creationOptions = null) =>
            Subscribe(new[] { channel }, creationOptions);

        bool Subscribe(string[] channels, ChannelCreationOptions options)
        {
            if (!connected) return false;
            foreach (var name in channels) ChatHost.Subscribe(userId, name, options);
            Deliver(() =>
            {
                foreach (var name in channels)
                {
                    var c = new ChatChannel();
                    if (ChatHost.publishing.Contains(name)) c.Subscribers.UnionWith(ChatHost.Users(name));
                    PublicChannels[name] = c;
                }
                listener.OnSubscribed(channels, channels.Select(_ => true).ToArray());
            });
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!connected) return false;
            foreach (var name in channels) ChatHost.Unsubscribe(userId, name);
            Deliver(() =>
            {
                foreach (var name in channels) PublicChannels.Remove(name);
                listener.OnUnsubscribed(channels);
            });
            return true;
        }

        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            if (!connected) return false;
            ChatHost.Publish(userId, channelName, message);
            return true;
        }

        /// <summary>Both sides get OnPrivateMessage; the channel is named "this user:other user" on each side, as Photon names it.</summary>
        public bool SendPrivateMessage(string target, object message, bool encrypt, bool forwardAsWebhook)
        {
            if (!connected) return false;
            ChatHost.SendPrivate(userId, target, message);
            return true;
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel) => PublicChannels.TryGetValue(channelName, out channel);

        public void Disconnect(ChatDisconnectCause cause)
        {
            if (!connected) return;
            connected = false;
            ChatHost.clients.Remove(this);
            foreach (var name in ChatHost.channels.Keys.ToList()) ChatHost.Unsubscribe(userId, name);
            incoming.Clear();
            Deliver(() =>
            {
                PublicChannels.Clear();
                listener.OnChatStateChange(ChatState.Disconnected);
                listener.OnDisconnected();
            });
        }

        internal void Deliver(Action action) => incoming.Add((Time.frameCount, action));
    }

    /// <summary>The host side of the chat stand-in: other users subscribe, publish and send private messages.</summary>
    public static class ChatHost
    {
        internal static readonly List<ChatClient> clients = new List<ChatClient>();
        internal static readonly Dictionary<string, List<string>> channels = new Dictionary<string, List<string>>();
        internal static readonly HashSet<string> publishing = new HashSet<string>();
        /// <summary>Every message sent, public or private (channel "sender:target"), in order.</summary>
        public static readonly List<(string channel, string sender, object message)> log = new List<(string, string, object)>();

        static ChatHost()
        {
            Engine.resetting += () => { clients.Clear(); channels.Clear(); publishing.Clear(); log.Clear(); };
        }

        internal static IEnumerable<string> Users(string channel) => channels.TryGetValue(channel, out var users) ? users : Enumerable.Empty<string>();

        /// <summary>A user subscribes to a channel; subscribers hear of it when the channel publishes its subscribers.</summary>
        public static void Subscribe(string user, string channel, ChannelCreationOptions options = null)
        {
            if (!channels.TryGetValue(channel, out var users))
            {
                channels[channel] = users = new List<string>();
                if (options != null && options.PublishSubscribers) publishing.Add(channel);
            }
            if (users.Contains(user)) return;
            users.Add(user);
            if (publishing.Contains(channel)) Tell(channel, user, c => { c.PublicChannels[channel].Subscribers.Add(user); c.listener.OnUserSubscribed(channel, user); });
        }

        public static void Unsubscribe(string user, string channel)
        {
            if (!channels.TryGetValue(channel, out var users) || !users.Remove(user)) return;
            if (publishing.Contains(channel)) Tell(channel, user, c => { c.PublicChannels[channel].Subscribers.Remove(user); c.listener.OnUserUnsubscribed(channel, user); });
        }

        static void Tell(string channel, string user, Action<ChatClient> action)
        {
            foreach (var c in clients.Where(c => c.userId != user && Users(channel).Contains(c.userId)))
                c.Deliver(() => { if (c.PublicChannels.ContainsKey(channel)) action(c); });
        }

        /// <summary>A message to a channel: every subscriber, the sender too, gets it on OnGetMessages.</summary>
        public static void Publish(string sender, string channel, object message)
        {
            log.Add((channel, sender, message));
            foreach (var c in clients.Where(c => Users(channel).Contains(c.userId)))
                c.Deliver(() => c.listener.OnGetMessages(channel, new[] { sender }, new[] { message }));
        }

        public static void SendPrivate(string sender, string target, object message)
        {
            log.Add((sender + ":" + target, sender, message));
            foreach (var c in clients.Where(c => c.userId == sender || c.userId == target))
            {
                string other = c.userId == sender ? target : sender;
                c.Deliver(() => c.listener.OnPrivateMessage(sender, message, c.userId + ":" + other));
            }
        }
    }
}
