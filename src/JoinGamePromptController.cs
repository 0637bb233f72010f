using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers to join a friend's open game, while invites and the settings' join prompts allow it.
/// </summary>
public class JoinGamePromptController : MonoBehaviour
{
    private static JoinGamePromptController joinGamePromptController;

    [SerializeField] private GameObject promptWindow;
    [SerializeField] private Text promptText;

    private NetworkManagerWiz.FriendStatus shownFriend;

    public static JoinGamePromptController Instance()
    {
        return joinGamePromptController;
    }

    void Awake()
    {
        joinGamePromptController = this;
    }

    public void DoFriendPrompt(NetworkManagerWiz.FriendStatus friendStatus)
    {
        if (!GameController.gameInvites || !ServerSideSettings.CurrentSettings().doJoinPrompts)
        {
            return;
        }
        shownFriend = friendStatus;
        promptText.text = string.Format("{0} is in a game", friendStatus.displayName);
        promptWindow.SetActive(true);
    }

    /// <summary>
    /// Closes the prompt only when it is that friend's.
    /// </summary>
    public void KillFriendPrompt(NetworkManagerWiz.FriendStatus friendStatus)
    {
        if (shownFriend != null && shownFriend.friendId == friendStatus.friendId)
        {
            Dismiss();
        }
    }

    public void Join()
    {
        string roomName = shownFriend.roomName;
        Dismiss();
        NetworkManagerWiz.Instance().JoinGame(roomName, false, true);
    }

    public void Dismiss()
    {
        promptWindow.SetActive(false);
        shownFriend = null;
    }
}
