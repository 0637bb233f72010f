// Stand-in for Photon PUN classic's client (PhotonNetwork and its types) talking to an in-process game
// server (PhotonServer, not Photon's: it keeps the rooms, and a test or a run may host another player's
// room on it). Callbacks reach every live component by method name on later frames, and wait while
// isMessageQueueRunning is false. The environment variable PHOTON_UNREACHABLE=1 makes connecting fail.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }

    public enum DebugLevel
    {
        OFF,
        ERROR,
        WARNING,
        INFO,
        ALL
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView
        {
            get { return GetComponent<PhotonView>(); }
        }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
        }
    }
}

/// <summary>
/// PUN's isMine is a read-only property worked out from the view's owner and the network state;
/// here it is a plain field that stays false until something sets it.
/// </summary>
public class PhotonView : UnityEngine.MonoBehaviour
{
    /// <summary>Set by whoever instantiates the object: true for the local player's own objects.</summary>
    public bool isMine;
}

public enum CloudRegionCode
{
    us
}

public static class ErrorCode
{
    public const short GameFull = 32765;
    public const short GameClosed = 32764;
    public const short GameIdAlreadyExists = 32766;
    public const short GameDoesNotExist = 32758;
    public const short NoRandomMatchFound = 32760;
}

public class TypedLobby
{
}

public class PhotonPlayer
{
    public string NickName;
}

public class RoomOptions
{
    public bool isOpen = true;
    public bool isVisible = true;
    public byte maxPlayers;
    public ExitGames.Client.Photon.Hashtable customRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class Room
{
    public string Name;
    public bool IsOpen;
    public bool IsVisible;
    public byte MaxPlayers;
    public string GameVersion;
    public ExitGames.Client.Photon.Hashtable customProperties;
    public readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();

    public Room(string name, RoomOptions options, string gameVersion)
    {
        Name = name;
        IsOpen = options.isOpen;
        IsVisible = options.isVisible;
        MaxPlayers = options.maxPlayers;
        GameVersion = gameVersion;
        customProperties = options.customRoomProperties ?? new ExitGames.Client.Photon.Hashtable();
    }

    public bool IsFull
    {
        get { return MaxPlayers > 0 && Players.Count >= MaxPlayers; }
    }
}

/// <summary>Not Photon's: the in-process game server.</summary>
public static class PhotonServer
{
    public static readonly List<Room> Rooms = new List<Room>();

    /// <summary>Puts another player's room on the server, as that player's game would.</summary>
    public static Room HostRoom(string name, string gameVersion, RoomOptions options, string playerName)
    {
        Room room = new Room(name, options, gameVersion);
        room.Players.Add(new PhotonPlayer { NickName = playerName });
        Rooms.Add(room);
        return room;
    }

    internal static bool Unreachable
    {
        get { return Environment.GetEnvironmentVariable("PHOTON_UNREACHABLE") == "1"; }
    }
}

public static class PhotonNetwork
{
    private class PhotonHandler : UnityEngine.MonoBehaviour
    {
        void Update()
        {
            while (callbacks.Count > 0 && callbacks.Peek().Key < Time.frameCount && isMessageQueueRunning)
            {
                KeyValuePair<string, object> callback = callbacks.Dequeue().Value;
                foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                {
                    go.SendMessage(callback.Key, callback.Value);
                }
            }
        }

        void OnApplicationQuit()
        {
            Disconnect();
            offline = false;
            isMessageQueueRunning = true;
            callbacks.Clear();
        }
    }

    private static readonly Queue<KeyValuePair<int, KeyValuePair<string, object>>> callbacks = new Queue<KeyValuePair<int, KeyValuePair<string, object>>>();
    private static PhotonHandler handler;
    private static PhotonPlayer localPlayer;
    private static bool offline;
    public static float BackgroundTimeout;
    public static string gameVersion;
    public static string playerName = "";
    public static bool isMessageQueueRunning = true;
    public static bool connected { get; private set; }
    public static bool insideLobby { get; private set; }
    public static Room room { get; private set; }

    public static bool connectedAndReady
    {
        get { return connected; }
    }

    public static bool inRoom
    {
        get { return room != null; }
    }

    public static PhotonPlayer masterClient
    {
        get { return room == null ? null : room.Players.FirstOrDefault(); }
    }

    /// <summary>Offline: connected at once, and rooms are local.</summary>
    public static bool offlineMode
    {
        get { return offline; }
        // Switching offline on sends no OnConnectedToMaster here, though PUN sends one. This
        // setter also leaves any room and sets connected itself, where PUN refuses to go offline
        // while connected.
        set
        {
            Leave();
            offline = value;
            connected = value;
            insideLobby = false;
        }
    }

    private static void Callback(string methodName, object value = null)
    {
        if (handler == null)
        {
            GameObject go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<PhotonHandler>();
        }
        callbacks.Enqueue(new KeyValuePair<int, KeyValuePair<string, object>>(Time.frameCount, new KeyValuePair<string, object>(methodName, value)));
    }

    private static object[] Error(short code, string message)
    {
        return new object[] { code, message };
    }

    /// <summary>
    /// The region is ignored, and a failure reaches OnFailedToConnectToPhoton with no
    /// DisconnectCause argument. OnConnectedToMaster always follows a success, which PUN does only
    /// with autoJoinLobby off, since nothing here joins the lobby on its own.
    /// </summary>
    public static bool ConnectToRegion(CloudRegionCode region, string version)
    {
        gameVersion = version;
        if (PhotonServer.Unreachable)
        {
            Callback("OnFailedToConnectToPhoton");
            return true;
        }
        connected = true;
        Callback("OnConnectedToPhoton");
        Callback("OnConnectedToMaster");
        return true;
    }

    public static void Disconnect()
    {
        if (!connected)
        {
            return;
        }
        Leave();
        connected = false;
        insideLobby = false;
        Callback("OnDisconnectedFromPhoton");
    }

    public static bool JoinLobby()
    {
        if (!connected || inRoom)
        {
            return false;
        }
        insideLobby = true;
        Callback("OnJoinedLobby");
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom)
        {
            return false;
        }
        if (offline)
        {
            Enter(new Room(roomName ?? "offline room", roomOptions, gameVersion));
        }
        else if (roomName != null && PhotonServer.Rooms.Any(r => r.Name == roomName))
        {
            Callback("OnPhotonCreateRoomFailed", Error(ErrorCode.GameIdAlreadyExists, "A game with this name exists already."));
        }
        else
        {
            Room created = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions, gameVersion);
            PhotonServer.Rooms.Add(created);
            Enter(created);
        }
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        // In offline mode PUN's JoinRoom and JoinRandomRoom enter a local offline room; here both
        // return false and send nothing.
        if (!connected || offline || inRoom)
        {
            return false;
        }
        Room found = PhotonServer.Rooms.FirstOrDefault(r => r.Name == roomName && r.GameVersion == gameVersion);
        if (found == null)
        {
            Callback("OnPhotonJoinRoomFailed", Error(ErrorCode.GameDoesNotExist, "Game does not exist."));
        }
        else if (!found.IsOpen)
        {
            Callback("OnPhotonJoinRoomFailed", Error(ErrorCode.GameClosed, "Game closed."));
        }
        else if (found.IsFull)
        {
            Callback("OnPhotonJoinRoomFailed", Error(ErrorCode.GameFull, "Game full."));
        }
        else
        {
            Enter(found);
        }
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (!connected || offline || inRoom)
        {
            return false;
        }
        Room found = PhotonServer.Rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && !r.IsFull && r.GameVersion == gameVersion);
        if (found == null)
        {
            Callback("OnPhotonRandomJoinFailed", Error(ErrorCode.NoRandomMatchFound, "No match found."));
        }
        else
        {
            Enter(found);
        }
        return true;
    }

    public static bool LeaveRoom()
    {
        if (!inRoom)
        {
            return false;
        }
        Leave();
        Callback("OnLeftRoom");
        return true;
    }

    private static void Enter(Room joined)
    {
        localPlayer = new PhotonPlayer { NickName = playerName };
        joined.Players.Add(localPlayer);
        room = joined;
        insideLobby = false;
        // PUN sends OnCreatedRoom before OnJoinedRoom for a room the client makes. This stub sends
        // only OnJoinedRoom, for CreateRoom as for the joins.
        Callback("OnJoinedRoom");
    }

    /// <summary>A room that its last player leaves is closed by the server.</summary>
    private static void Leave()
    {
        if (room != null)
        {
            room.Players.Remove(localPlayer);
            if (room.Players.Count == 0)
            {
                PhotonServer.Rooms.Remove(room);
            }
            room = null;
        }
    }
}
