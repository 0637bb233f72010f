using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One overlay window for the connection's states; its text says which.
/// </summary>
public class ConnectionOverlay : MonoBehaviour
{
    private static ConnectionOverlay connectionOverlay;

    [SerializeField] private GameObject window;
    [SerializeField] private Text message;

    public static ConnectionOverlay Instance()
    {
        return connectionOverlay;
    }

    void Awake()
    {
        connectionOverlay = this;
    }

    public void ShowConnectingPrompt()
    {
        Show("Connecting...");
    }

    public void ShowLoadingPrompt()
    {
        Show("Loading...");
    }

    public void ShowConnectivityPrompt()
    {
        Show("Could not reach the server. Check your connection.");
    }

    public void ShowJoinFailPrompt(short code)
    {
        Show(string.Format("Could not join the game (error {0}).", code));
    }

    public void ShowJoinFriendFailPrompt()
    {
        Show("Could not join your friend's game.");
    }

    public void Dismiss()
    {
        window.SetActive(false);
    }

    private void Show(string text)
    {
        message.text = text;
        window.SetActive(true);
    }
}
