/*
 * Connects to Photon with a version string picked by the cross-play setting, retries failed
 * connects, and runs a Photon Chat client for a friends list kept in PlayerPrefs as JSON under
 * "friendsList" and "friendStatus:<id>". Update pumps the chat client, hands queued friend ids to
 * chat and sends our status to newly added friends once chat can chat. Our own status goes out as
 * JSON through SetOnlineStatus on connection and room changes, and friends' statuses come back
 * through OnStatusUpdate to drive the friends menu and join prompts. The join entry points first
 * wait a frame to check the stealth setting, may switch offline mode, and then call themselves
 * again with the check skipped. If Photon is not ready they store onConnect, which OnJoinedLobby
 * replays.
 */
using UnityEngine;
using Photon;
using System.Collections;
using System.Collections.Generic;
using Chat = ExitGames.Client.Photon.Chat;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Sharing;

//This class contains the logic to connect to photon as well as the logic for chatting
public class NetworkManagerWiz : Photon.PunBehaviour, Chat.IChatClientListener
{
    /// <summary>
    /// Properties of the room this client last created; OnJoinedRoom reads these instead of the
    /// room's own properties when IsInOfflineMode is true.
    /// </summary>
    private ExitGames.Client.Photon.Hashtable offlineCustomProperties;
    /// <summary>
    /// Set only through EnterOfflineMode and cleared by ExitOfflineMode; while true,
    /// IsInOfflineMode reports false even though PhotonNetwork.offlineMode is on, and connection
    /// failures stop retrying.
    /// </summary>
    private static bool stealthMode = false;
    private bool wasOnlinePriorToTutorial = false;
    /// <summary>
    /// Incremented by every Connect and reset on OnConnectedToPhoton and by each join flow. Traced
    /// through the failure handlers: attempt 1 fails and retries after 0.5s, attempt 2 fails and
    /// retries after 1.0s, and attempt 3 fails with 3 &lt; 3 false, so the connectivity prompt is
    /// shown.
    /// </summary>
    private int connectionAttempts = 0;
    private const int maxConnectionAttempts = 3;
    /// <summary>
    /// One-shot continuation; OnJoinedLobby invokes it and then sets it to null.
    /// </summary>
    private System.Action onConnect;

    /// <summary>
    /// Status payload serialized with JsonUtility, which is why the fields are public. The same
    /// shape is broadcast as our chat status, sent privately to new friends and stored per friend
    /// in PlayerPrefs.
    /// </summary>
    [System.Serializable]
    public class FriendStatus
    {
        public bool isOnline;
        public string friendId;
        public string displayName;
        public string gameVersion;
        public bool joinable;
        public string roomName;

        /// <summary>
        /// Omitting the optional arguments gives a status that is not joinable and has an empty
        /// room name.
        /// </summary>
        public FriendStatus(bool isOnline, string friendId, string displayName, string gameVersion, bool joinable = false, string roomName = "")
        {
            this.isOnline = isOnline;
            this.friendId = friendId;
            this.displayName = displayName;
            this.gameVersion = gameVersion;
            this.joinable = joinable;
            this.roomName = roomName;
        }
    }

    /// <summary>
    /// Two id arrays persisted together as JSON. friendIdsToNotify holds friends who have not yet
    /// been sent our status by private message; Update empties it after sending.
    /// </summary>
    [System.Serializable]
    public class FriendsList
    {
        public string[] friendIds;
        public string[] friendIdsToNotify;

        public FriendsList()
        {
            friendIds = new string[0];
            friendIdsToNotify = new string[0];
        }

        /// <summary>
        /// Linear ordinal comparison over friendIds; cost grows with the list, which is only
        /// touched on friend events.
        /// </summary>
        public bool Contains(string id)
        {
            for (int i = 0; i < friendIds.Length; i++)
            {
                if (string.Equals(friendIds[i], id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false on a duplicate so callers can tell a new friend from an existing one. The
        /// array is rebuilt through a List on each add because JsonUtility serializes arrays.
        /// </summary>
        public bool Add(string id)
        {
            for (int i = 0; i < friendIds.Length; i++)
            {
                if (string.Equals(friendIds[i], id))
                {
                    return false;
                }
            }
            List<string> temp = new List<string>(friendIds);
            temp.Add(id);
            friendIds = temp.ToArray();
            return true;
        }

        /// <summary>
        /// List.Remove drops only the first match; an id that is not present leaves the contents
        /// unchanged.
        /// </summary>
        public void Remove(string id)
        {
            List<string> temp = new List<string>(friendIds);
            temp.Remove(id);
            friendIds = temp.ToArray();
        }

        public bool ContainsNotify(string id)
        {
            for (int i = 0; i < friendIdsToNotify.Length; i++)
            {
                if (string.Equals(friendIdsToNotify[i], id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same duplicate rule as Add, applied to the notify array.
        /// </summary>
        public bool AddNotify(string id)
        {
            for (int i = 0; i < friendIdsToNotify.Length; i++)
            {
                if (string.Equals(friendIdsToNotify[i], id))
                {
                    return false;
                }
            }
            List<string> temp = new List<string>(friendIdsToNotify);
            temp.Add(id);
            friendIdsToNotify = temp.ToArray();
            return true;
        }

        public void RemoveNotify(string id)
        {
            List<string> temp = new List<string>(friendIdsToNotify);
            temp.Remove(id);
            friendIdsToNotify = temp.ToArray();
        }

        public bool HaveFriendsToNotify()
        {
            return friendIdsToNotify.Length > 0;
        }

        public void ClearNotifies()
        {
            friendIdsToNotify = new string[0];
        }
    }

    /// <summary>
    /// Assigned in Awake; Instance returns null before any instance has woken.
    /// </summary>
    private static NetworkManagerWiz networkManager;

    //Instance
    public static NetworkManagerWiz Instance()
    {
        return networkManager;
    }

    [SerializeField]
    private string gameVersion = "0.1";
    /// <summary>
    /// Either gameVersion or gameVersion with "_AND" appended, set in Awake from the crossPlay
    /// setting and later by SplitPlay. Players on different version strings are kept apart by
    /// Photon.
    /// </summary>
    private string splitPlayGameVersion;
    /// <summary>
    /// Time.time at which Update next checks whether chat needs reconnecting; the first check is at
    /// 15s, and later checks follow every 5s.
    /// </summary>
    private float nextchatKeepAlive = 15.0f;
    /// <summary>
    /// Time.time of the next friend-queue and notify pass in Update.
    /// </summary>
    private float nextChatUpdate = 0f;
    private const float chatUpdatePeriod = 5f;
    private bool addedFriends = false;
    /// <summary>
    /// Ids waiting for chatClient.AddFriends; they can only be sent once chat can chat, so they are
    /// queued here and flushed by Update.
    /// </summary>
    private List<string> friendsToAdd = new List<string>();
    /// <summary>
    /// In-memory statuses keyed by friend id; RefreshFriendsList hands their values to the menu.
    /// </summary>
    private Dictionary<string, FriendStatus> friendStatuses = new Dictionary<string, FriendStatus>();

    private Chat.ChatClient chatClient;
    private FriendsList friendsList;

    /// <summary>
    /// Needs ServerSideSettings to be available already. It chooses the connect version, registers
    /// the singleton and restores friends and their last saved statuses.
    /// </summary>
    void Awake()
    {
        splitPlayGameVersion = gameVersion;
        // With gameVersion "0.1" and crossPlay off, splitPlayGameVersion becomes "0.1_AND"; with
        // crossPlay on it stays "0.1".
        if (!ServerSideSettings.CurrentSettings().crossPlay)
        {
            splitPlayGameVersion = string.Format("{0}_AND", gameVersion);
        }
        networkManager = this;
        PhotonNetwork.BackgroundTimeout = 3f;
        DebugWindow.PrintMessage(string.Format("IP address {0}, external ip address {1}", Network.player.ipAddress, Network.player.externalIP), Color.red);

        //deserialize friends list
        friendsList = JsonUtility.FromJson<FriendsList>(PlayerPrefs.GetString("friendsList"));
        if (friendsList == null)
        {
            //there is no friendsList string saved, so create a new friendsList
            friendsList = new FriendsList();
        }
        else
        {
            //otherwise add all the friends to our persisted list of friends
            foreach (string friendId in friendsList.friendIds)
            {
                // Every saved friend is queued so chat starts tracking its status after it
                // connects.
                friendsToAdd.Add(friendId);
                string playerPrefKey = string.Format("friendStatus:{0}", friendId);
                if (PlayerPrefs.HasKey(playerPrefKey))
                {
                    FriendStatus savedFriendStatus = JsonUtility.FromJson<FriendStatus>(PlayerPrefs.GetString(playerPrefKey));
                    if (savedFriendStatus != null)
                    {
                        // A restored status is shown offline until a fresh status update arrives
                        // from chat.
                        savedFriendStatus.isOnline = false;
                        savedFriendStatus.joinable = false;//our own joinability is part of the status message we broadcast, and it can get out of sync if we crash 
                        friendStatuses[friendId] = savedFriendStatus;
                        continue;
                    }
                }
                // Used when no status was saved for this friend or the saved JSON did not parse.
                friendStatuses[friendId] = new FriendStatus(false, friendId, "unknown", string.Empty, false, string.Empty);
            }
        }
    }

    void Start()
    {
        //! Stops the object from being destroyed on load 
        DontDestroyOnLoad(gameObject);

        // Starts the master-client log loop and the first Photon connection; later connection
        // callbacks start chat.
        StartCoroutine(MasterPrint());
        Connect();
    }

    /// <summary>
    /// Each frame: pump chat callbacks, run the throttled friend pass, and check whether chat needs
    /// reconnecting.
    /// </summary>
    void Update()
    {
        if (chatClient != null)
        {
            //!Makes Photon Chat fire callbacks
            chatClient.Service();
        }
        // While chat is ready the pass runs every 5s; while it is not, it is rechecked every 0.5s
        // so queued work goes out soon after chat comes up.
        if (Time.time > nextChatUpdate)
        {
            if (chatClient != null && chatClient.CanChat)
            {
                if (friendsToAdd.Count > 0)
                {
                    chatClient.AddFriends(friendsToAdd.ToArray());
                    friendsToAdd.Clear();
                }
                if (friendsList.HaveFriendsToNotify())
                {
                    // Sent to new friends as online, not joinable and with no room, whatever our
                    // actual room state is.
                    FriendStatus myStatus = new FriendStatus(true, PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), NetworkManagerWiz.Instance().GameVersion(), false, string.Empty);
                    foreach (string notifyFriendId in friendsList.friendIdsToNotify)
                    {
                        chatClient.SendPrivateMessage(notifyFriendId, JsonUtility.ToJson(myStatus), false);
                    }
                    // Clearing and then saving means friends already notified are not messaged
                    // again on the next launch.
                    friendsList.ClearNotifies();
                    PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));
                }
                nextChatUpdate = Time.time + chatUpdatePeriod;
            }
            else
            {
                nextChatUpdate = Time.time + 0.5f;
            }
        }
        if (Time.time > nextchatKeepAlive)
        {
            // Chat is only reconnected while Photon itself is connected.
            if (PhotonNetwork.connected && (chatClient == null || !chatClient.CanChat))
            {
                Connect_Chat();
            }
            nextchatKeepAlive = Time.time + 5f;
        }
    }

    /// <summary>
    /// Logs the master client's nickname every 3 seconds for as long as this object lives.
    /// </summary>
    IEnumerator MasterPrint()
    {
        while (true)
        {
            yield return new WaitForSeconds(3f);
            if (PhotonNetwork.masterClient != null)
            {
                DebugWindow.PrintMessage(string.Format("MASTER {0}", PhotonNetwork.masterClient.NickName), Color.Lerp(Color.yellow, Color.red, 0.5f));
            }
        }
    }

    /// <summary>
    /// Reads crossPlay at call time, so it can differ from splitPlayGameVersion after SplitPlay has
    /// changed it. This value is compared against friends' statuses.
    /// </summary>
    public string GameVersion()
    {
        if (ServerSideSettings.CurrentSettings().crossPlay)
        {
            return gameVersion;
        }
        else
        {
            return splitPlayGameVersion;
        }
    }

    /// <summary>
    /// Each call counts as an attempt for the retry limit. It always uses the US region and
    /// splitPlayGameVersion.
    /// </summary>
    public void Connect()
    {
        connectionAttempts++;
        Debug.LogFormat("Connection attempt {0}", connectionAttempts);
        DebugWindow.PrintMessage(string.Format("PHOTON Connection attempt {0}", connectionAttempts), Color.cyan);
        // JOIN THE GAME SERVER
        PhotonNetwork.ConnectToRegion(CloudRegionCode.us, splitPlayGameVersion);
    }

    /// <summary>
    /// Reuses the existing client and reconnects only when it cannot chat. It disconnects first so
    /// a half-open session is dropped. The stored friendId is the chat user id, so friends address
    /// this client by it.
    /// </summary>
    public void Connect_Chat()
    {
        if (chatClient == null)
        {
            chatClient = new Chat.ChatClient(this);
        }
        if (!chatClient.CanChat)
        {
            chatClient.Disconnect();
            chatClient.ChatRegion = "US";
            chatClient.Connect("YOUR_PHOTON_CHAT_APP_ID", "gunsRoyale", new Chat.AuthenticationValues(PlayerPrefs.GetString("friendId")));
        }
    }

    /// <summary>
    /// Publishes our status only when chat can chat; the argument is used only in the log. Example:
    /// inside open room "r1" this gives joinable true and roomName "r1"; outside a room it gives
    /// false and empty.
    /// </summary>
    public void UpdateStatus(string from)
    {
        if (chatClient == null || !chatClient.CanChat)
            return;
        // isOnline is false only in plain offline mode; in stealth mode IsInOfflineMode is false,
        // so we still appear online.
        FriendStatus myStatus = new FriendStatus(!IsInOfflineMode(), PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), GameVersion(),
            //joinable = 
            PhotonNetwork.room != null && PhotonNetwork.room.IsOpen,
            //roomName = 
            PhotonNetwork.room != null ? PhotonNetwork.room.Name : string.Empty
            );
        string payload = JsonUtility.ToJson(myStatus);
        Debug.LogErrorFormat("UpdateStatus from {0}; online is {1}", from, myStatus.isOnline);
        if (!string.IsNullOrEmpty(payload))
        {
            chatClient.SetOnlineStatus(Chat.ChatUserStatus.Online, payload);
        }
    }

    public bool IsFriend(string friendId)
    {
        return friendsList.Contains(friendId);
    }

    /// <summary>
    /// Already-known ids return at once. Otherwise the id is saved, marked for a status message and
    /// queued for chat tracking, and the menu is refreshed.
    /// </summary>
    public void AddFriend(string friendId, string displayName = null)
    {
        if (friendsList.Contains(friendId))
        {
            //already have this friend
            return;
        }

        if (friendsList.Add(friendId))
        {
            //this is a new friend
            friendsList.AddNotify(friendId);
        }
        //save new friends list
        PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));
        //add to the contacts visible in-game menus
        string saveKey = string.Format("friendStatus:{0}", friendId);
        // Placeholder status; a previously saved status for this id replaces it, even over the
        // displayName argument.
        FriendStatus thisFriend = new FriendStatus(false, friendId, "unknown", string.Empty, false, string.Empty);
        if (!string.IsNullOrEmpty(displayName))
        {
            thisFriend.displayName = displayName;
        }
        if (PlayerPrefs.HasKey(saveKey))
        {
            FriendStatus savedFriendStatus = JsonUtility.FromJson<FriendStatus>(PlayerPrefs.GetString(saveKey));
            if (savedFriendStatus != null)
            {
                thisFriend = savedFriendStatus;
            }
        }
        friendStatuses[friendId] = thisFriend;
        PlayerPrefs.SetString(saveKey, JsonUtility.ToJson(thisFriend));
        //add to photon's friend-status list
        friendsToAdd.Add(friendId);
        RefreshFriendsList();
    }

    /// <summary>
    /// Removes the id from both arrays, its saved status and the in-memory map, then redraws the
    /// menu.
    /// </summary>
    public void RemoveFriend(string friendId)
    {
        friendsList.Remove(friendId);
        friendsList.RemoveNotify(friendId);
        PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));

        //remove from the contacts visible in-game menus
        string saveKey = string.Format("friendStatus:{0}", friendId);
        PlayerPrefs.DeleteKey(saveKey);
        friendStatuses.Remove(friendId);
        RefreshFriendsList();
    }

    /// <summary>
    /// Depends on MenuFriends.Instance being available whenever friends change.
    /// </summary>
    public void RefreshFriendsList()
    {
        MenuFriends.Instance().Populate(new List<FriendStatus>(friendStatuses.Values));
    }

    /// <summary>
    /// Opens the native share sheet with localized text and a link carrying our friendId and
    /// URL-escaped player name; FinishedInvite ignores the share result.
    /// </summary>
    public void InviteFriend()
    {
        ShareSheet shareSheet = new ShareSheet();
        shareSheet.Text = Localizer.String("gr_267");//"Come play Guns Royale with me!";
        shareSheet.URL = string.Format("http://games.example/gunsroyale.html?friendId={0}&displayName={1}", PlayerPrefs.GetString("friendId"), WWW.EscapeURL(PlayerPrefs.GetString("playerName")));

        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView(shareSheet, FinishedInvite);
    }

    private void FinishedInvite(eShareResult _result)
    {
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel debugLevel, string message)
    {
    }

    public void OnDisconnected()
    {
    }

    /// <summary>
    /// Chat connected, so our status is published straight away.
    /// </summary>
    public void OnConnected()
    {
        UpdateStatus("OnConnected");
    }

    public void OnChatStateChange(Chat.ChatState state)
    {}

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
    }

    //! Called when a message for a ChatClient.PrivateChannel arrives and once when this client subscribes to a private channel (being the incoming invitation).
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        // Messages carrying our own friendId are ignored.
        if (string.Equals(sender, PlayerPrefs.GetString("friendId")))
        {
            Debug.LogErrorFormat("This is my own message; skipping");
            return;
        }
        // A message from someone not in the list is treated as a friend request: it is parsed as a
        // FriendStatus and the player is prompted. Messages from existing friends fall through
        // with no effect.
        if (!friendsList.Contains(sender))
        {
            //this is a new friend request
            FriendStatus recievedFriendStatus = JsonUtility.FromJson<FriendStatus>((string)message);
            if (recievedFriendStatus != null)
            {
                MenuFriends.Instance().PromptAddFriend(recievedFriendStatus);
            }
            // Refreshes our broadcast status after handling a request.
            UpdateStatus("OnPrivateMessage");
            return;
        }
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {}

    /// <summary>
    /// Handles only users in the friends list. A status with a message replaces the stored status
    /// and may raise or remove a join prompt; an offline status with no message just marks the
    /// friend offline.
    /// </summary>
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        Debug.LogErrorFormat("User {0} updated status ({1})", user, status);
        if (friendsList.Contains(user))
        {
            if (gotMessage && message != null)
            {
                FriendStatus recievedFriendStatus = JsonUtility.FromJson<FriendStatus>((string)message);
                if (recievedFriendStatus != null)
                {
                    // An offline status can still carry the friend's last message, so isOnline is
                    // forced false.
                    if (status == Chat.ChatUserStatus.Offline)
                    {
                        recievedFriendStatus.isOnline = false;
                    }
                    friendStatuses[user] = recievedFriendStatus;
                    string saveKey = string.Format("friendStatus:{0}", user);
                    // The raw message is stored; Awake resets isOnline and joinable when it
                    // reloads it.
                    PlayerPrefs.SetString(saveKey, (string)message);
                    // Join prompts only apply when the friend reports a room and the same
                    // GameVersion as ours; a non-joinable room clears any prompt already shown.
                    if (!string.IsNullOrEmpty(recievedFriendStatus.roomName))
                    {
                        if (string.Equals(NetworkManagerWiz.Instance().GameVersion(), recievedFriendStatus.gameVersion))
                        {
                            if (recievedFriendStatus.joinable)
                            {
                                JoinGamePromptController.Instance().DoFriendPrompt(recievedFriendStatus);
                            }
                            else
                            {
                                JoinGamePromptController.Instance().KillFriendPrompt(recievedFriendStatus);
                            }
                        }
                    }
                    RefreshFriendsList();
                }
            }
            else if (status == Chat.ChatUserStatus.Offline)
            {
                if (friendStatuses.ContainsKey(user))
                {
                    friendStatuses[user].isOnline = false;
                    RefreshFriendsList();
                }
            }
        }
    }

    private void OnApplicationQuit()
    {
        if (chatClient != null)
        {
            // Drops the chat session when the application quits.
            chatClient.Disconnect();
        }
    }

    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public void OnDisconnectedFromPhoton()
    {
        DebugWindow.PrintMessage("PHOTON OnDisconnectedFromPhoton", Color.cyan);
    }

    /// <summary>
    /// In stealth mode failures are left alone; otherwise retries back off by 0.5s per attempt up
    /// to maxConnectionAttempts.
    /// </summary>
    public void OnConnectionFail()
    {
        DebugWindow.PrintMessage("PHOTON OnConnectionFail", Color.cyan);
        if (stealthMode)
            return;
        if (connectionAttempts < maxConnectionAttempts)
        {
            WaitForSecondsThenConnect(0.5f * connectionAttempts);
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectivityPrompt();
        }
    }

    /// <summary>
    /// Same retry policy as OnConnectionFail.
    /// </summary>
    public void OnFailedToConnectToPhoton()
    {
        DebugWindow.PrintMessage("PHOTON OnFailedToConnectToPhoton", Color.cyan);
        if (stealthMode)
            return;
        if (connectionAttempts < maxConnectionAttempts)
        {
            WaitForSecondsThenConnect(0.5f * connectionAttempts);
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectivityPrompt();
        }
    }

    /// <summary>
    /// Resets the attempt counter and starts chat on every successful connect.
    /// </summary>
    public void OnConnectedToPhoton()
    {
        DebugWindow.PrintMessage("PHOTON OnConnectedToPhoton", Color.cyan);
        connectionAttempts = 0;
        Debug.LogFormat("GameVersion {0}", PhotonNetwork.gameVersion);
        Connect_Chat();
        //to be removed after 0.2 and all split-user protocols are removed:
        if (PhotonNetwork.connected && !PhotonNetwork.inRoom && !string.Equals(PhotonNetwork.gameVersion, splitPlayGameVersion))
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.gameVersion = splitPlayGameVersion;
            Connect();
        }
    }

    /// <summary>
    /// A failed friend join leaves, returns to the start menu and shows the friend-specific prompt.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        DebugWindow.PrintMessage("PHOTON OnPhotonJoinRoomFailed", Color.cyan);
        if (joiningFriendGame)
        {
            PhotonNetwork.LeaveRoom();
            MenusManager.Instance().OpenMenu(MenuType.START);
            ConnectionOverlay.Instance().ShowJoinFriendFailPrompt();
            return;
        }
        if (codeAndMsg.Length > 0)
        {
            // Full, closed, duplicate-id or missing rooms fall back to JoinRandomGame(false),
            // which repeats the stealth check. Other codes show their code in a prompt, and an
            // empty array shows -1.
            if ((short)codeAndMsg[0] == ErrorCode.GameFull || (short)codeAndMsg[0] == ErrorCode.GameClosed || (short)codeAndMsg[0] == ErrorCode.GameIdAlreadyExists || (short)codeAndMsg[0] == ErrorCode.GameDoesNotExist)
            {
                JoinRandomGame(false);
            }
            else
            {
                ConnectionOverlay.Instance().ShowJoinFailPrompt((short)codeAndMsg[0]);
            }
        }
        else
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
        }
    }

    /// <summary>
    /// Pending delayed reconnect; kept so a new request can kill the earlier one first.
    /// </summary>
    private Job waitConnectJob;
    /// <summary>
    /// Kill on the earlier job is called before the replacement is created, so repeated failures do
    /// not queue several reconnects.
    /// </summary>
    private void WaitForSecondsThenConnect(float waitTime)
    {
        if (waitConnectJob != null)
        {
            waitConnectJob.Kill();
        }
        waitConnectJob = new Job(_waitForSecondsThenConnect(waitTime), true);
    }
    private IEnumerator _waitForSecondsThenConnect(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Connect();
    }

    /// <summary>
    /// Runs the stored continuation once and clears it, then publishes our status.
    /// </summary>
    public void OnJoinedLobby()
    {
        DebugWindow.PrintMessage("PHOTON OnJoinedLobby", Color.cyan);
        //call back to other methods
        if (onConnect != null)
        {
            onConnect();
        }
        onConnect = null;
        UpdateStatus("OnJoinedLobby");
    }

    /// <summary>
    /// After reaching the master server it joins the lobby, which leads to OnJoinedLobby and any
    /// stored continuation.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        DebugWindow.PrintMessage("PHOTON OnConnectedToMaster", Color.cyan);
        PhotonNetwork.JoinLobby();
    }

    /// <summary>
    /// First pass (flag false, not offline) waits a frame for the stealth check. If stealth is
    /// needed it goes offline in stealth and retries after 0.1s; if not, it leaves an earlier
    /// stealth mode before retrying. The second pass creates a private one-player room.
    /// </summary>
    public void DoTutorial(bool ignoreStealthMode = false)
    {
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
            delegate
            {
                EnterOfflineMode(true);
                StartCoroutine(WaitThenDo(0.1f,
                delegate
                {
                    DoTutorial(true);
                }));
            },
            delegate
            {
                if (NetworkManagerWiz.stealthMode)
                {
                    ExitOfflineMode();
                    StartCoroutine(WaitThenDo(0.1f,
                    delegate
                    {
                        DoTutorial(true);
                    }));
                    return;
                }
                DoTutorial(true);
            }));
            return;
        }
        connectionAttempts = 0;
        if (!PhotonNetwork.insideLobby)
        {
            PhotonNetwork.JoinLobby();
        }
        if (IsInOfflineMode())
        {
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectingPrompt();
        }
        // Online but not ready: the flow is stored to rerun from the start once the lobby is
        // joined, and a reconnect is scheduled in 0.5s.
        if (!NetworkManagerWiz.stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            onConnect = delegate { DoTutorial(false); };
            WaitForSecondsThenConnect(0.5f);
            return;
        }
        // Closed, hidden and single-player, so no one else can join the tutorial room.
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.isOpen = false;
        roomOptions.isVisible = false;
        roomOptions.maxPlayers = 1;

        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props.Add("map", (int)Level.Queue);
        string settings = JsonUtility.ToJson(ServerSideSettings.settings);
        props.Add("settings", settings);
        props.Add("creator", PhotonNetwork.playerName);
        props.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));
        roomOptions.customRoomProperties = props;
        // Only the creator fields are exposed in lobby listings; map and settings travel with the
        // room.
        roomOptions.CustomRoomPropertiesForLobby = new string[] { "creator", "creatorFriendId" };

        // Kept so OnJoinedRoom can find the map and settings in offline mode.
        offlineCustomProperties = props;

        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

    /// <summary>
    /// Same two-pass structure as DoTutorial. It clears joiningFriendGame so a later join failure
    /// takes the generic path.
    /// </summary>
    public void JoinRandomGame(bool ignoreStealthMode = false)
    {
        joiningFriendGame = false;
        DebugWindow.PrintMessage(string.Format("PHOTON JoinRandomGame ignoreStealthMode={0}", ignoreStealthMode), Color.cyan);
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
            delegate
            {
                EnterOfflineMode(true);
                StartCoroutine(WaitThenDo(0.1f,
                delegate
                {
                    JoinRandomGame(true);
                }));
            },
            delegate
            {
                if (NetworkManagerWiz.stealthMode)
                {
                    ExitOfflineMode();
                    StartCoroutine(WaitThenDo(0.1f,
                    delegate
                    {
                        JoinRandomGame(true);
                    }));
                    return;
                }
                JoinRandomGame(true);
            }));
            return;
        }
        connectionAttempts = 0;
        if (IsInOfflineMode())
        {
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectingPrompt();
        }
        if (!NetworkManagerWiz.stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            onConnect = delegate { JoinRandomGame(false); };
            WaitForSecondsThenConnect(0.5f);
            return;
        }
        if (!PhotonNetwork.insideLobby)
        {
            PhotonNetwork.JoinLobby();
        }
        // Offline or stealth play skips matchmaking and creates a room at once.
        if (IsInOfflineMode() || NetworkManagerWiz.stealthMode)
        {
            OnPhotonRandomJoinFailed();
        }
        else
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    /// <summary>
    /// Chosen by the last JoinGame or JoinRandomGame call; OnPhotonJoinRoomFailed reads it.
    /// </summary>
    private bool joiningFriendGame = false;
    /// <summary>
    /// Same two-pass structure. When offline or in stealth the named room is not joined; a new room
    /// is created locally instead.
    /// </summary>
    public void JoinGame(string name, bool ignoreStealthMode, bool friendGame)
    {
        joiningFriendGame = friendGame;
        DebugWindow.PrintMessage(string.Format("PHOTON JoinGame {0} ignoreStealthMode={1}", name, ignoreStealthMode), Color.cyan);
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
            delegate
            {
                EnterOfflineMode(true);
                StartCoroutine(WaitThenDo(0.1f,
                delegate
                {
                    JoinGame(name, true, friendGame);
                }));
            },
            delegate
            {
                if (NetworkManagerWiz.stealthMode)
                {
                    ExitOfflineMode();
                    StartCoroutine(WaitThenDo(0.1f,
                    delegate
                    {
                        JoinGame(name, true, friendGame);
                    }));
                    return;
                }
                JoinGame(name, true, friendGame);
            }));
            return;
        }
        connectionAttempts = 0;
        if (IsInOfflineMode())
        {
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectingPrompt();
        }
        if (!NetworkManagerWiz.stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            onConnect = delegate { JoinGame(name, false, friendGame); };
            WaitForSecondsThenConnect(0.5f);
            return;
        }
        if (!PhotonNetwork.insideLobby)
        {
            PhotonNetwork.JoinLobby();
        }
        if (IsInOfflineMode() || NetworkManagerWiz.stealthMode)
        {
            OnPhotonRandomJoinFailed();
        }
        else
        {
            PhotonNetwork.JoinRoom(name);
        }
    }

    /// <summary>
    /// Creates a visible, open room sized by maxPlayers from the settings, on the map chosen by
    /// LevelManager.HostLevel; the join flows call it directly.
    /// </summary>
    private void OnPhotonRandomJoinFailed()
    {
        DebugWindow.PrintMessage("PHOTON OnPhotonRandomJoinFailed", Color.cyan);

        RoomOptions roomOptions = new RoomOptions();
        roomOptions.isOpen = true;
        roomOptions.isVisible = true;
        roomOptions.maxPlayers = (byte)ServerSideSettings.settings.maxPlayers;

        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props.Add("map", (int)LevelManager.HostLevel());
        string settings = JsonUtility.ToJson(ServerSideSettings.settings);
        props.Add("settings", settings);
        props.Add("creator", PhotonNetwork.playerName);
        props.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));
        roomOptions.customRoomProperties = props;
        roomOptions.CustomRoomPropertiesForLobby = new string[] { "creator", "creatorFriendId" };

        offlineCustomProperties = props;


        // Room properties are also kept locally for OnJoinedRoom in offline mode.
        PhotonNetwork.CreateRoom(null, roomOptions, null);//if room name is null, a name is generated
    }

    /// <summary>
    /// Also called with no arguments by OnJoinedRoom, which shows code -1.
    /// </summary>
    private void OnPhotonCreateRoomFailed(object[] codeAndMsg = null)
    {
        DebugWindow.PrintMessage("PHOTON OnPhotonCreateRoomFailed", Color.cyan);
        PhotonNetwork.LeaveRoom();
        MenusManager.Instance().OpenMenu(MenuType.START);
        if (codeAndMsg != null && codeAndMsg.Length > 0)
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt((short)codeAndMsg[0]);
        }
        else
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
        }
    }

    /// <summary>
    /// Picks the properties source by offline mode. A room without "map" is treated as a failed
    /// creation.
    /// </summary>
    public override void OnJoinedRoom()
    {
        DebugWindow.PrintMessage("PHOTON OnJoinedRoom", Color.cyan);
        ExitGames.Client.Photon.Hashtable props;
        if (IsInOfflineMode())
        {
            props = offlineCustomProperties;
        }
        else
        {
            props = PhotonNetwork.room.customProperties;
        }
        if (props != null && props.ContainsKey("map"))
        {
            // Photon's message queue is paused while the level loads, so room messages wait for
            // the new scene. It resumes two frames later.
            PauseMessageQueue();
            if (props.ContainsKey("settings"))
            {
                // Room settings are applied before the level loads.
                ServerSideSettings.ParseRoomSettings((string)props["settings"]);
            }
            LevelManager.LoadLevel((Level)(int)props["map"]);
            UpdateStatus("OnJoinedRoom");
            StartCoroutine(WaitThenUnpauseMessageQueue());
        }
        else
        {
            OnPhotonCreateRoomFailed();
        }
    }

    public override void OnLeftRoom()
    {
        DebugWindow.PrintMessage("PHOTON OnLeftRoom", Color.cyan);
        UpdateStatus("OnLeftRoom");
    }

    /// <summary>
    /// Order matters: stealth is set before disconnecting, so failure callbacks see it and do not
    /// retry. In stealth the broadcast status stays online; plain offline broadcasts offline.
    /// </summary>
    public void EnterOfflineMode(bool goStealth = false)
    {
        stealthMode = goStealth;
        Disconnect();
        PhotonNetwork.offlineMode = true;
        UpdateStatus("EnterOfflineMode");
    }

    /// <summary>
    /// No-op unless offline mode is on. It clears stealth and reconnects at the end of the frame.
    /// </summary>
    public void ExitOfflineMode()
    {
        if (!PhotonNetwork.offlineMode)
        {
            return;
        }
        stealthMode = false;
        PhotonNetwork.offlineMode = false;
        StartCoroutine(WaitThenConnect());
    }

    IEnumerator WaitThenConnect()
    {
        yield return new WaitForEndOfFrame();
        Connect();
    }

    /// <summary>
    /// Stealth mode runs with PhotonNetwork.offlineMode on but reports not offline here; callers
    /// that must know about stealth also test stealthMode.
    /// </summary>
    public static bool IsInOfflineMode()
    {
        if (stealthMode)
        {
            return false;
        }
        return PhotonNetwork.offlineMode;
    }

    /// <summary>
    /// Waits two frames so the level load called just before can complete first.
    /// </summary>
    IEnumerator WaitThenUnpauseMessageQueue()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UnpauseMessageQueue();
    }

    private static void PauseMessageQueue()
    {
        if (PhotonNetwork.isMessageQueueRunning)
        {
            PhotonNetwork.isMessageQueueRunning = false;
        }
    }

    private static void UnpauseMessageQueue()
    {
        if (!PhotonNetwork.isMessageQueueRunning)
        {
            PhotonNetwork.isMessageQueueRunning = true;
        }
    }

    private IEnumerator CheckVersionThen(System.Action onFound, System.Action onNotFound)
    {
        // The wait means either callback runs at least one frame after the caller returned.
        yield return new WaitForEndOfFrame();
        // One frame after starting, a version in the settings' stealth list plays offline (found);
        // any other goes on online (not found).
        if (ServerSideSettings.CurrentSettings().UseStealthMode())
        {
            onFound();
        }
        else if (onNotFound != null)
        {
            onNotFound();
        }
    }

    /// <summary>
    /// Waits the given seconds, then runs the action if one was given.
    /// </summary>
    private IEnumerator WaitThenDo(float waitTime, System.Action action)
    {
        yield return new WaitForSeconds(waitTime);
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Example: gameVersion "0.1" with split true gives "0.1_AND". It reconnects only when
    /// connected, outside a room and on a different version, so an active match is not interrupted.
    /// </summary>
    public void SplitPlay(bool split)
    {
        if (split)
        {
            splitPlayGameVersion = string.Format("{0}_AND",gameVersion);
        }
        else
        {
            splitPlayGameVersion = gameVersion;
        }
        if (PhotonNetwork.connected && !PhotonNetwork.inRoom && !string.Equals(PhotonNetwork.gameVersion, splitPlayGameVersion))
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.gameVersion = splitPlayGameVersion;
            Connect();
        }
    }

    /// <summary>
    /// Builds a JSON-style string array by hand: ids "a" and "b" give ["a","b"], and an empty list
    /// gives [].
    /// </summary>
    public string FriendsListMarshalled()
    {
        string marshalled = "[";
        for (int i = 0; i < friendsList.friendIds.Length; i++)
        {
            if (i < friendsList.friendIds.Length - 1)
            {
                marshalled += string.Format("\"{0}\",",friendsList.friendIds[i]);
            }
            else
            {
                marshalled += string.Format("\"{0}\"", friendsList.friendIds[i]);
            }
        }
        marshalled += "]";
        return marshalled;
    }
}
