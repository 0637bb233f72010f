/*
 * Exercises NetworkManagerWiz's connection and matchmaking against PhotonNetwork's static state.
 * It covers reaching the lobby, retrying an unreachable server, creating or joining rooms whose
 * custom properties carry the map, settings and creator, join failures, the offline tutorial room,
 * offline and stealth play, and reconnecting with a platform-suffixed game version. Tests drive
 * the manager through Run commands and direct calls on the singleton, then read
 * PhotonNetwork.room, the overlay text and the log.
 */
using System;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

/// <summary>Connection and matchmaking through NetworkManagerWiz and the Photon stand-in.</summary>
public class NetworkTests : GameTest
{
    /// <summary>
    /// Shorthand for the NetworkManagerWiz singleton, used where a test calls the manager directly
    /// rather than through Run.
    /// </summary>
    private static NetworkManagerWiz Network
    {
        get { return NetworkManagerWiz.Instance(); }
    }

    [Fact]
    public void StartConnectsReachesTheLobbyAndStartsChat()
    {
        // One second after start, the first attempt has reached the lobby with game version 0.1
        // and status updates have begun.
        Run("wait 1");
        Assert.Contains("Connection attempt 1", Log);
        Assert.True(PhotonNetwork.insideLobby);
        Assert.Equal("0.1", PhotonNetwork.gameVersion);
        Assert.Contains("UpdateStatus from OnConnected;", Log);
    }

    [Fact]
    public void AnUnreachableServerIsTriedThreeTimesThenPrompted()
    {
        // Attempts are counted at 0.4, 1.2 and 2.5 seconds: one, two, then three, and the overlay
        // appears only after the third.
        Environment.SetEnvironmentVariable("PHOTON_UNREACHABLE", "1");
        Run("wait 0.4");
        Assert.Equal(1, Count(Log, "PHOTON Connection attempt"));
        Run("wait 0.8");
        Assert.Equal(2, Count(Log, "PHOTON Connection attempt"));
        Assert.False(Shown("OverlayWindow"));
        Run("wait 1.3");
        Assert.Equal(3, Count(Log, "PHOTON Connection attempt"));
        Assert.Contains("Could not reach the server", TextOf("OverlayText"));

        // Stealth mode expects the disconnect: no retry.
        Network.EnterOfflineMode(true);
        // In stealth mode a failed connect adds just one attempt, four in total, with no retries;
        // leaving offline mode restores the normal state.
        Network.Connect();
        Run("wait 2");
        Assert.Equal(4, Count(Log, "PHOTON Connection attempt"));
        Network.ExitOfflineMode();
    }

    [Fact]
    public void JoinRandomGameCreatesARoomOrJoinsAnotherPlayersOne()
    {
        // With no open room, joining at random creates one: open, visible, 14 players from the
        // default settings, the Queue map, the settings as JSON and a creator key.
        Run("wait 1", "NetworkManager.JoinRandomGame", "wait 1");
        Room room = PhotonNetwork.room;
        Assert.True(room.IsOpen && room.IsVisible);
        Assert.Equal(14, room.MaxPlayers);
        Assert.Equal((int)Level.Queue, room.customProperties["map"]);
        Assert.Equal(JsonUtility.ToJson(ServerSideSettings.settings), room.customProperties["settings"]);
        Assert.True(room.customProperties.ContainsKey("creator"));
        Assert.True(Shown("Roof"));
        // Inside a room, CurrentSettings returns a separate object from the global settings.
        Assert.NotSame(ServerSideSettings.settings, ServerSideSettings.CurrentSettings());

        Restart();
        // Another player's visible room "theirs" is joined instead of a new one being created,
        // giving two players.
        Run("wait 1", "OtherPlayer.HostRoom theirs 0.1 true", "NetworkManager.JoinRandomGame", "wait 1");
        Assert.Equal("theirs", PhotonNetwork.room.Name);
        Assert.Equal(2, PhotonNetwork.room.Players.Count);
    }

    [Fact]
    public void JoinGameFailuresFallBackOrPrompt()
    {
        // A failed join to a friend's game leaves the player out of any room, back at the start
        // menu with the friend message.
        Run("wait 1", "NetworkManager.JoinGame nosuch false true", "wait 1");
        Assert.False(PhotonNetwork.inRoom);
        Assert.Equal("Could not join your friend's game.", TextOf("OverlayText"));
        Assert.True(Shown("StartMenu"));

        Run("NetworkManager.JoinGame nosuch false false");
        // The failure callback is called directly with code 32762; only the code reaches the
        // overlay, and the join then falls back to another room.
        Network.OnPhotonJoinRoomFailed(new object[] { (short)32762, "Server full." });
        Assert.Equal("Could not join the game (error 32762).", TextOf("OverlayText"));
        Run("wait 1");
        Assert.True(PhotonNetwork.inRoom);
        Assert.NotEqual("nosuch", PhotonNetwork.room.Name);
    }

    [Fact]
    public void TutorialPlaysAloneInAClosedHiddenOfflineRoom()
    {
        // The tutorial shows "Loading..." first, then opens an offline room that is closed,
        // hidden, has room for one player and uses the Queue map.
        Run("wait 1", "NetworkManager.EnterOfflineMode", "NetworkManager.DoTutorial");
        Assert.Equal("Loading...", TextOf("OverlayText"));
        Run("wait 1");
        Room room = PhotonNetwork.room;
        Assert.True(PhotonNetwork.offlineMode);
        Assert.False(room.IsOpen || room.IsVisible);
        Assert.Equal(1, room.MaxPlayers);
        Assert.Equal((int)Level.Queue, room.customProperties["map"]);
        Assert.True(Shown("Roof"));
    }

    [Fact]
    public void OfflineModeComesAndGoesAndStealthPlaysOfflineUnseen()
    {
        Run("wait 1", "NetworkManager.EnterOfflineMode");
        Assert.True(NetworkManagerWiz.IsInOfflineMode());
        // Leaving offline mode reconnects to the lobby.
        Run("NetworkManager.ExitOfflineMode", "wait 1");
        Assert.False(PhotonNetwork.offlineMode);
        Assert.True(PhotonNetwork.insideLobby);

        // When sms lists the current version 0.1, a random join plays in an offline room while
        // IsInOfflineMode still reports false.
        ServerSideSettings.settings.sms = new[] { "0.1" };
        Run("NetworkManager.JoinRandomGame", "wait 1");
        Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.False(NetworkManagerWiz.IsInOfflineMode());
        Assert.True(Shown("Roof"));
        Network.ExitOfflineMode();
    }

    [Fact]
    public void SplitPlayReconnectsWithTheSuffixedVersion()
    {
        Run("wait 1");
        // With cross-play off, SplitPlay disconnects and reconnects with "_AND" appended to the
        // game version.
        ServerSideSettings.settings.crossPlay = false;
        Run("NetworkManager.SplitPlay true", "wait 1");
        Assert.Contains("OnDisconnectedFromPhoton", Log);
        Assert.Equal("0.1_AND", PhotonNetwork.gameVersion);
        Assert.Equal("0.1_AND", Network.GameVersion());
        Assert.True(PhotonNetwork.insideLobby);
    }
}
