/*
 * xUnit tests that drive the game with GameTest's Run commands and check the friends feature
 * through NetworkManagerWiz, the FriendsList text, the prompts and PlayerPrefs. Restart splits the
 * tests into steps, so they check what survives in the saved prefs.
 */
using UnityEngine;
using Xunit;

/// <summary>Friends over the Photon Chat stand-in; the other players are the example's OtherPlayer.</summary>
public class FriendTests : GameTest
{
    private static NetworkManagerWiz Network
    {
        get { return NetworkManagerWiz.Instance(); }
    }

    [Fact]
    public void FriendsListIsSavedAndComesBack()
    {
        // The third AddFriend repeats id a with another name, yet the list stays two ids long and
        // keeps the first name; b was added without a name, so it shows as unknown.
        Run("NetworkManager.AddFriend a Ann", "NetworkManager.AddFriend b", "NetworkManager.AddFriend a Other");
        Assert.Equal("[\"a\",\"b\"]", Network.FriendsListMarshalled());
        Assert.Equal("Ann (offline)\nunknown (offline)\n", TextOf("FriendsList"));

        // IsFriend is still true after Restart, so the list must be read back from prefs; removing
        // a must also drop its friendStatus key and its entry in friendsList.
        Restart();
        Assert.True(Network.IsFriend("a"));
        Run("NetworkManager.RefreshFriendsList");
        Assert.Equal("Ann (offline)\nunknown (offline)\n", TextOf("FriendsList"));
        Run("NetworkManager.RemoveFriend a");
        Assert.False(Network.IsFriend("a"));
        Assert.False(PlayerPrefs.HasKey("friendStatus:a"));
        Assert.DoesNotContain("\"a\"", PlayerPrefs.GetString("friendsList"));
        Assert.Equal("unknown (offline)\n", TextOf("FriendsList"));
        Run("NetworkManager.RemoveFriend b");
        Assert.Equal("[]", Network.FriendsListMarshalled());
    }

    [Fact]
    public void FriendRequestsGoOnceAndOpenThePromptForStrangers()
    {
        Run("OtherPlayer.Connect bob Bob", "NetworkManager.AddFriend bob", "wait 2");
        Assert.Equal(1, Count(Log, "Bob got a message from " + PlayerPrefs.GetString("friendId")));
        Assert.Contains("This is my own message", Log);
        Restart();
        // Eight more seconds after Restart still leave one copy of the message line, so a request
        // to a friend who was already asked is not sent again.
        Run("OtherPlayer.Connect bob Bob", "wait 8");
        Assert.Equal(1, Count(Log, "Bob got a message from " + PlayerPrefs.GetString("friendId")));

        // A request from bob, already a friend, opens no prompt; only the stranger carl gets one.
        Run("OtherPlayer.SendFriendRequest 0.1", "wait 1");
        Assert.False(Shown("AddFriendPrompt"));
        Run("OtherPlayer.Connect carl Carl", "OtherPlayer.SendFriendRequest 0.1", "wait 1");
        Assert.Equal("Carl wants to be your friend", TextOf("AddFriendText"));
        Run("Friends.AcceptFriend");
        Assert.False(Shown("AddFriendPrompt"));
        Assert.True(Network.IsFriend("carl"));
        Assert.Contains("Carl (offline)", TextOf("FriendsList"));
    }

    [Fact]
    public void FriendStatusUpdatesTheMenuAndOffersToJoin()
    {
        Run("wait 1", "NetworkManager.AddFriend dan", "OtherPlayer.Connect dan Dan", "OtherPlayer.AddFriend", "wait 6");
        Run("OtherPlayer.HostRoom danRoom 0.1 true", "OtherPlayer.SetStatus danRoom true 0.1", "wait 1");
        Assert.Equal("Dan (in a game)\n", TextOf("FriendsList"));
        Assert.Contains("danRoom", PlayerPrefs.GetString("friendStatus:dan"));
        Assert.Equal("Dan is in a game", TextOf("JoinPromptText"));
        // Status true with 0.1 opens the join prompt, false closes it, and a second true with 0.2
        // must not open it again.
        Run("OtherPlayer.SetStatus danRoom false 0.1", "wait 1");
        Assert.False(Shown("JoinPromptWindow"));
        Run("OtherPlayer.SetStatus danRoom true 0.2", "wait 1");
        Assert.False(Shown("JoinPromptWindow"));
        Run("OtherPlayer.Disconnect", "wait 1");
        Assert.Equal("Dan (offline)\n", TextOf("FriendsList"));

        Run("OtherPlayer.Connect dan Dan", "OtherPlayer.SetStatus danRoom true 0.1", "wait 1", "JoinPrompt.Join", "wait 1");
        Assert.Equal("danRoom", PhotonNetwork.room.Name);
    }

    [Fact]
    public void InviteFriendSharesTheInviteTextAndLink()
    {
        PlayerPrefs.SetString("playerName", "Ann Lee");
        Run("NetworkManager.InviteFriend");
        Assert.Contains("Share sheet: Come play with me! http://games.example/", Log);
        // The space in the display name must arrive encoded as a plus in the query of the invite
        // link.
        Assert.Contains("?friendId=" + PlayerPrefs.GetString("friendId") + "&displayName=Ann+Lee\n", Log);
    }
}
