using ExitGames.Client.Photon.Chat;
using UnityEngine;

/// <summary>
/// Another player's game on this machine, as typed events ask: it hosts rooms on the Photon
/// stand-in's server and talks to the player of this device through a second chat client.
/// </summary>
public class OtherPlayer : MonoBehaviour, IChatClientListener
{
    private ChatClient chatClient;
    private string friendId;
    private string displayName;

    public void HostRoom(string roomName, string gameVersion, bool open)
    {
        RoomOptions options = new RoomOptions();
        options.isOpen = open;
        options.maxPlayers = 4;
        options.customRoomProperties = new ExitGames.Client.Photon.Hashtable();
        options.customRoomProperties.Add("map", (int)LevelManager.HostLevel());
        options.customRoomProperties.Add("settings", JsonUtility.ToJson(new ServerSideSettings.Settings()));
        options.customRoomProperties.Add("creator", displayName);
        PhotonServer.HostRoom(roomName, gameVersion, options, displayName);
    }

    public void Connect(string friendId, string displayName)
    {
        this.friendId = friendId;
        this.displayName = displayName;
        chatClient = new ChatClient(this);
        chatClient.Connect("app", "1", new AuthenticationValues(friendId));
    }

    /// <summary>
    /// A friend request: our status, sent privately to the player of this device.
    /// </summary>
    public void SendFriendRequest(string gameVersion)
    {
        chatClient.SendPrivateMessage(PlayerPrefs.GetString("friendId"), Status(string.Empty, false, gameVersion), false);
    }

    public void AddFriend()
    {
        chatClient.AddFriends(new[] { PlayerPrefs.GetString("friendId") });
    }

    public void SetStatus(string roomName, bool joinable, string gameVersion)
    {
        chatClient.SetOnlineStatus(ChatUserStatus.Online, Status(roomName, joinable, gameVersion));
    }

    public void Disconnect()
    {
        chatClient.Disconnect();
    }

    private string Status(string roomName, bool joinable, string gameVersion)
    {
        return JsonUtility.ToJson(new NetworkManagerWiz.FriendStatus(true, friendId, displayName, gameVersion, joinable, roomName));
    }

    void Update()
    {
        if (chatClient != null)
        {
            chatClient.Service();
        }
    }

    void OnApplicationQuit()
    {
        if (chatClient != null)
        {
            chatClient.Disconnect();
        }
    }

    public void OnConnected()
    {
        Debug.LogFormat("{0}'s chat is connected", displayName);
    }

    public void OnDisconnected()
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        Debug.LogFormat("{0} got a message from {1}: {2}", displayName, sender, message);
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        Debug.LogFormat("{0} sees {1} with status {2}: {3}", displayName, user, status, message);
    }
}
