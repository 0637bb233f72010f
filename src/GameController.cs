using System;
using UnityEngine;

/// <summary>
/// The player's saved state, loaded from PlayerPrefs when it wakes and written by Save(). The first
/// run makes the player's friendId, the chat user id that friends and invite links use.
/// </summary>
public class GameController : MonoBehaviour
{
    public static int coins;
    public static int matchesRun;
    public static int menuTutorialStatus;
    public static bool aimAssist;
    public static bool gameInvites;

    void Awake()
    {
        if (!PlayerPrefs.HasKey("friendId"))
        {
            PlayerPrefs.SetString("friendId", Guid.NewGuid().ToString("N"));
        }
        coins = PlayerPrefs.GetInt("coins", 0);
        matchesRun = PlayerPrefs.GetInt("matchesRun", 0);
        menuTutorialStatus = PlayerPrefs.GetInt("menuTutorialStatus", 0);
        aimAssist = PlayerPrefs.GetInt("aimAssist", 1) == 1;
        gameInvites = PlayerPrefs.GetInt("gameInvites", 1) == 1;
    }

    public static void GetCoins(int amount)
    {
        coins += amount;
    }

    public static void Save()
    {
        PlayerPrefs.SetInt("coins", coins);
        PlayerPrefs.SetInt("matchesRun", matchesRun);
        PlayerPrefs.SetInt("menuTutorialStatus", menuTutorialStatus);
        PlayerPrefs.SetInt("aimAssist", aimAssist ? 1 : 0);
        PlayerPrefs.SetInt("gameInvites", gameInvites ? 1 : 0);
        PlayerPrefs.Save();
    }
}
