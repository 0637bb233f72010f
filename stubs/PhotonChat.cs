// Stand-in for Photon Chat's client, on an in-process chat server that routes by user id: a private
// message reaches its target and comes back to its sender; a status set with a message reaches every
// client that has that user as a friend; adding friends brings their current status; a disconnect sends
// Offline with no message. Events reach the listener from Service(). Another player is a second
// ChatClient in the same process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public interface IChatClientListener
    {
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public enum ChatState
    {
        Disconnected,
        Connecting,
        ConnectedToFrontEnd
    }

    public static class ChatUserStatus
    {
        public const int Offline = 0;
        public const int Online = 2;
    }

    public class AuthenticationValues
    {
        public string UserId;

        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }
    }

    public class ChatClient
    {
        // The chat server: the connected clients and each user's last status.
        private static readonly List<ChatClient> connected = new List<ChatClient>();
        private static readonly Dictionary<string, KeyValuePair<int, object>> statuses = new Dictionary<string, KeyValuePair<int, object>>();

        private readonly IChatClientListener listener;
        private readonly Queue<Action> events = new Queue<Action>();
        private readonly HashSet<string> friends = new HashSet<string>();
        public string ChatRegion;
        public string UserId { get; private set; }
        public ChatState State { get; private set; }

        public ChatClient(IChatClientListener listener)
        {
            this.listener = listener;
        }

        public bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            UserId = authValues.UserId;
            State = ChatState.Connecting;
            connected.Add(this);
            events.Enqueue(delegate
            {
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            if (!connected.Remove(this))
            {
                return;
            }
            State = ChatState.Disconnected;
            if (!connected.Any(c => c.UserId == UserId))
            {
                Broadcast(UserId, ChatUserStatus.Offline, null);
            }
            events.Enqueue(delegate
            {
                listener.OnChatStateChange(ChatState.Disconnected);
                listener.OnDisconnected();
            });
        }

        public void Service()
        {
            while (events.Count > 0)
            {
                events.Dequeue()();
            }
        }

        /// <summary>
        /// Photon Chat's client returns false when it cannot chat or the list is empty. Here
        /// friends are added in any state, even before connecting, and a null array throws in the
        /// loop.
        /// </summary>
        public bool AddFriends(string[] friendIds)
        {
            foreach (string friendId in friendIds)
            {
                friends.Add(friendId);
                KeyValuePair<int, object> status;
                if (statuses.TryGetValue(friendId, out status))
                {
                    StatusUpdate(friendId, status.Key, status.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Photon Chat's client refuses this and returns false when it cannot chat. This stub
        /// stores and broadcasts the status in any state, even before Connect.
        /// </summary>
        public bool SetOnlineStatus(int status, object message)
        {
            Broadcast(UserId, status, message);
            return true;
        }

        public bool SendPrivateMessage(string target, object message, bool encrypt)
        {
            if (!CanChat)
            {
                return false;
            }
            string sender = UserId;
            foreach (ChatClient client in connected.Where(c => c.UserId == target || c == this))
            {
                client.events.Enqueue(() => client.listener.OnPrivateMessage(sender, message, sender + ":" + target));
            }
            return true;
        }

        private static void Broadcast(string user, int status, object message)
        {
            statuses[user] = new KeyValuePair<int, object>(status, message);
            foreach (ChatClient client in connected.Where(c => c.friends.Contains(user)))
            {
                client.StatusUpdate(user, status, message);
            }
        }

        private void StatusUpdate(string user, int status, object message)
        {
            events.Enqueue(() => listener.OnStatusUpdate(user, status, message != null, message));
        }
    }
}
