using UnityEngine;
using System;
using Assets.SimpleAndroidNotifications;

public class Notifications : MonoBehaviour
{
    public static void RegisterForNotifications()
    {
    }

    public static void SetLocalNotification(string text, int minutes, bool withBadge = true)
    {
        #if UNITY_ANDROID || UNITY_IPHONE
        NotificationManager.SendWithAppIcon(TimeSpan.FromMinutes(minutes), text, text, Color.white, NotificationIcon.Bell);
        #endif
    }

    public static void CancelAllNotifications()
    {
        #if UNITY_ANDROID
        NotificationManager.CancelAll();
        #elif UNITY_IPHONE
        NotificationManager.CancelAll();
        #endif
    }

    private static void ResetAppBadgeIcon()
    {}

    public static void SetUpReturnNotifications()
    {
        SetLocalNotification("Come join the fight!", 7 * 24 * 60, false);
        SetLocalNotification("The battle waits for you! Come join the fight!", 30 * 24 * 60, false);
    }
}
