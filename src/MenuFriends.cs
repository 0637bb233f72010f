using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The friends menu: one line per friend, and the prompt that answers a friend request.
/// </summary>
public class MenuFriends : MonoBehaviour
{
    private static MenuFriends menuFriends;

    [SerializeField] private Text friendsText;
    [SerializeField] private GameObject addFriendPrompt;
    [SerializeField] private Text addFriendText;

    private NetworkManagerWiz.FriendStatus requester;

    public static MenuFriends Instance()
    {
        return menuFriends;
    }

    void Awake()
    {
        menuFriends = this;
    }

    public void Populate(List<NetworkManagerWiz.FriendStatus> friends)
    {
        string lines = "";
        foreach (NetworkManagerWiz.FriendStatus friend in friends)
        {
            string state = !friend.isOnline ? "offline" : string.IsNullOrEmpty(friend.roomName) ? "online" : "in a game";
            lines += string.Format("{0} ({1})\n", friend.displayName, state);
        }
        friendsText.text = lines;
    }

    public void PromptAddFriend(NetworkManagerWiz.FriendStatus friendStatus)
    {
        requester = friendStatus;
        addFriendText.text = string.Format("{0} wants to be your friend", friendStatus.displayName);
        addFriendPrompt.SetActive(true);
    }

    public void AcceptFriend()
    {
        NetworkManagerWiz.Instance().AddFriend(requester.friendId, requester.displayName);
        addFriendPrompt.SetActive(false);
    }

    public void DismissFriendPrompt()
    {
        addFriendPrompt.SetActive(false);
    }
}
