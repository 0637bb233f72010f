// Stand-in for the local notifications plug-in (Assets.SimpleAndroidNotifications): it keeps and prints
// what is scheduled, with its delay; CancelAll empties the list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell
    }

    public static class NotificationManager
    {
        /// <summary>Not the plug-in's: what is scheduled, as delay and message.</summary>
        public static readonly List<KeyValuePair<TimeSpan, string>> Scheduled = new List<KeyValuePair<TimeSpan, string>>();

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            Scheduled.Add(new KeyValuePair<TimeSpan, string>(delay, message));
            Debug.LogFormat("Notification in {0}: {1}", delay, message);
            return Scheduled.Count;
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
            Debug.Log("Notifications cancelled");
        }
    }
}
