/// <summary>
/// A player in the match; myPlayer is the local player's, the one whose PhotonView is its own.
/// </summary>
public class NetworkedPlayer : Photon.MonoBehaviour
{
    public static NetworkedPlayer myPlayer;

    void Awake()
    {
        if (photonView.isMine)
        {
            myPlayer = this;
        }
    }
}
