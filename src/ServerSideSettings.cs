/*
 * Holds the game's tunable settings and menu content, both fetched as JSON from a remote host.
 * Awake puts default objects in the static fields so readers have values before any fetch, and
 * Start then requests both files. CurrentSettings returns the room's settings while in a Photon
 * room and the fetched or default ones otherwise. A successful social fetch rebuilds the news
 * panel, then shows the update prompt or, if none is due, the first undismissed alert; dismissing
 * either moves on to the next alert after half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

public class ServerSideSettings : MonoBehaviour
{
    private static ServerSideSettings _instance;
    
    /// <summary>
    /// These are plain serializable fields so JsonUtility can write and read them. The initial
    /// values are the defaults used until a fetch succeeds or a room supplies its own.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public float pistolDamageMultiplier = 1;
        public float smgDamageMultiplier = 1;
        public float shotgunDamageMultiplier = 1;
        public float rifleDamageMultiplier = 1;

        public float weaponDropRate = 2.2f;
        public float clothingDropRate = 3f;
        public float consumableDropRate = 2f;

        public bool pa = false;

        public float pistolDropRate = 0.7f;
        public float smgDropRate = 3f;
        public float shotgunDropRate = 2f;
        public float rifleDropRate = 1f;

        public float backpackDropRate = 1.2f;
        public float shoesDropRate = 0.22f;
        public float beltDropRate = 0.75f;
        public float legArmorDropRate = 0.75f;
        public float maskDropRate = 0.4f;
        public float headArmorDropRate = 0.4f;
        public float jacketDropRate = 0.5f;
        public float bodyArmorDropRate = 0.5f;
        public float glovesDropRate = 0.3f;

        public float ammoDropRate = 1f;
        public float healthDropRate = 2f;
        public float grenadeDropRate = 2f;

        /// <summary>
        /// The default zone arrays differ in length: 7 damages, 6 start times, 5 shrink times and 8
        /// radii.
        /// </summary>
        public float[] zoneDamages = { 0.01f, 0.018f, 0.025f, 0.04f, 0.08f, 0.12f, 0.2f };
        public float[] zoneStartTimes = { 30f, 20f, 20f, 30f, 45f, 45f };
        public float[] zoneShrinkTimes = { 30f, 25f, 20f, 15f, 10f };
        public float[] zoneRadii = { 120f, 80f, 60f, 32, 12f, 6f, 3f, 0f };

        public float onlineMatchmakingLength = 20f;
        public float offlineMatchmakingLength = 8f;

        public int maxPlayers = 14;
        public int maxAiPlayers = 13;

        public bool doJoinPrompts = true;

        public bool sm = true;
        public bool sm2 = true;
        public string[] sms = { "gr1.06" };
        public bool closeFullRooms = true;
        public bool resurrect = true;
        public bool safeResurrect = true;
        public bool forceSpawns = true;
        public bool safeForceSpawns = true;
        public bool masterLootRecovery = true;
        public bool otherLootRecovery = true;
        public bool safeLootRecovery = true;
        public bool closeOnResurrect;
        public float healAmount = 0.4f;
        public bool crossPlay = true;
        public float hitSpeedPenalty = 0.3f;
        public bool lootSetupRecovery = true;
        public bool lootSetupRecovery_onJoin = true;
        public bool ammoRecovery = true;
        public string[] itemBlacklist = new string[0];

        public int extra_numDrops = 0;
        public float extra_weaponDropRate = 1;
        public float extra_clothingDropRate = 3;
        public float extra_consumableDropRate = 2;
        public float extra_commonDropRate = 3;
        public float extra_uncommonDropRate = 2;
        public float extra_rareDropRate = 1;

        /// <summary>
        /// Serializes with indentation, then applies each pair in the replacement table, swapping
        /// its first string for its second.
        /// </summary>
        public string ToJson()
        {
            string json = JsonUtility.ToJson(this, true);
            foreach (string[] values in obfuscators)
            {
                json = json.Replace(values[0], values[1]);
            }
            return json;
        }

        /// <summary>
        /// Reverses the ToJson replacements, turning each pair's second string back into its first,
        /// before parsing. Invalid JSON makes JsonUtility throw ArgumentException, which the fetch
        /// coroutine catches.
        /// </summary>
        public static Settings FromJson(string json)
        {
            foreach (string[] values in obfuscators)
            {
                json = json.Replace(values[1], values[0]);
            }
            return JsonUtility.FromJson<Settings>(json);
        }

        public bool UsePopupAds()
        {
            return pa;
        }

        static string[][] obfuscators =
        {
            
        };

        /// <summary>
        /// Returns true only when the running game version exactly equals one of the strings in
        /// sms. A null or empty list gives false.
        /// </summary>
        public bool UseStealthMode()
        {
            if (sms == null || sms.Length == 0)
                return false;

            string gameVersion = NetworkManagerWiz.Instance().GameVersion();
            foreach (string sm in sms)
            {
                if (string.Equals(sm, gameVersion))
                    return true;
            }
            return false;
        }
    }

    [Serializable]
    public class Social
    {
        [Serializable]
        public class News
        {
            /// <summary>
            /// _date is the working value, and date holds it as a Windows file time because
            /// JsonUtility does not serialize DateTime. Social's ToJson and FromJson copy between
            /// the two, skipping null entries.
            /// </summary>
            public DateTime _date;
            public long date; // FileTime
            public Localizer.Entry title;
            public Localizer.Entry body;

            /// <summary>
            /// Builds one rich-text entry from the translated title, a small age tag and the
            /// translated body. diff.Days counts whole days, so 1 day 23 hours reads as Yesterday
            /// and a future date reads as Today.
            /// </summary>
            public string Stringify()
            {
                // Date
                DateTime now = UnbiasedTime.Instance.Now();
                TimeSpan diff = now.Subtract(_date);
                string daysAgo;
                if (diff.Days <= 0)
                    daysAgo = "(Today)";
                else if (diff.Days == 1)
                    daysAgo = "(Yesterday)";
                else
                    daysAgo = "(" + diff.Days + " days ago)";

                // Localize
                string title = Localizer.Translate(this.title);
                string body = "<size=20>" + Localizer.Translate(this.body) + "</size>";

                // Combine
                return title + " <size=12>" + daysAgo + "</size>" + "\n\n" + body + "\n";
            }
        }
        public News[] news;

        [Serializable]
        public class Alert
        {
            public int id;
            public Localizer.Entry title;
            public Localizer.Entry body;
            public string[] gameVersions;
        }
        public Alert[] alerts;

        [Serializable]
        public class UpdatePrompt
        {
            public string version;
            public Localizer.Entry title;
            public Localizer.Entry body;
        }
        public UpdatePrompt updatePrompt;

        public string ToJson()
        {
            foreach (News news in news)
            {
                if (news == null)
                    continue;
                news.date = news._date.ToFileTime();
            }
            return JsonUtility.ToJson(this, true);
        }
        public static Social FromJson(string json)
        {
            Social social = JsonUtility.FromJson<Social>(json);
            if (social != null && social.news != null)
            {
                foreach (News news in social.news)
                {
                    if (news == null)
                        continue;
                    news._date = DateTime.FromFileTime(news.date);
                }
            }
            return social;
        }
    }
    /// <summary>
    /// Awake sets these to defaults, and each is replaced whole on a successful fetch. roomSettings
    /// starts as the same object as settings, but a later settings fetch leaves roomSettings on its
    /// earlier object until ParseRoomSettings runs.
    /// </summary>
    public static Settings settings; // Server settings
    public static Settings roomSettings; // Settings while in a server
    public static Social social;

    private const float fetchLimitSeconds = 300; // 5 minutes
    private const string settingsUrl = "https://gamestudio.example/GunsRoyale/settings.json";
    private const string socialUrl = "https://gamestudio.example/GunsRoyale/social.json";

    /// <summary>
    /// Time.time of the last started fetch. It is set when a request starts, so a failed request
    /// also holds off the next one for the full limit.
    /// </summary>
    private float lastFetchTime = 0;

    // Update prompt
    [SerializeField] private GameObject updateWindow;
    [SerializeField] private Text updateTitle;
    [SerializeField] private Text updateBody;
    private bool dismissedThisRun = false;

    // Alerts
    int currentAlertId = -1;
    [SerializeField] private GameObject alertWindow;
    [SerializeField] private Text alertTitle;
    [SerializeField] private Text alertBody;

    // News
    [SerializeField] private GameObject newsNotification;
    [SerializeField] private Text notificationCount;
    [SerializeField] private Text newsBody;
    /// <summary>
    /// Newest news date from the last UpdateNews. haveLatestNewsDate stays false until news has
    /// loaded, so MarkNewsRead stores nothing before then.
    /// </summary>
    private DateTime latestNewsDate;
    private bool haveLatestNewsDate;

    /// <summary>
    /// Creates defaults here so readers have values before Start's fetches complete.
    /// DontDestroyOnLoad keeps this object across scene loads.
    /// </summary>
    void Awake()
    {
        _instance = this;
        settings = new Settings();
        roomSettings = settings;
        social = new Social();
        DontDestroyOnLoad(gameObject);
    }

    public static ServerSideSettings Instance()
    {
        return _instance;
    }
    
    /// <summary>
    /// Inside a Photon room the room's settings win; otherwise the fetched or default settings are
    /// used. A fresh default object covers the case where both are null.
    /// </summary>
    public static Settings CurrentSettings()
    {
        if (PhotonNetwork.inRoom && roomSettings != null)
            return roomSettings;
        else if (settings != null)
            return settings;
        else
            return new Settings();
    }

    /// <summary>
    /// A payload that parses to null falls back to the client's own settings.
    /// </summary>
    public static void ParseRoomSettings(string settingsJson)
    {
        var newSettings = JsonUtility.FromJson<Settings>(settingsJson);
        if (newSettings != null)
        {
            roomSettings = newSettings;
        }
        else
        {
            roomSettings = settings;
        }
    }

    void Start()
    {
        FetchSettings(true);
        FetchSocial();
    }

    /// <summary>
    /// Unless forced, fetches at most once per fetchLimitSeconds. With the last fetch at 100, a
    /// call at 350 does nothing and a call at 401 starts a request.
    /// </summary>
    public void FetchSettings(bool force = false)
    {
        if (force || Time.time > lastFetchTime + fetchLimitSeconds)
        {
            StartCoroutine(_fetchSettings());
            lastFetchTime = Time.time;
        }
    }

    IEnumerator _fetchSettings()
    {
        // The no-cache headers and the random t query value keep caches from returning stale JSON.
        // The one-byte body makes WWW send a POST.
        var headers = new Dictionary<string, string>();
        headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
        headers.Add("Pragma", "no-cache");
        headers.Add("Expires", "0");
        
        WWW www = new WWW(settingsUrl + "?t=" + UnityEngine.Random.value, new byte[1], headers);
        Debug.LogFormat("\nFetching server side settings at '{0}'...\n", www.url);
        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogFormat("\nSettings fetch failure: {0}\n", www.error);
            www.Dispose();
            yield break;
        }
        
        Settings fetchedSettings = null;
        try
        {
            fetchedSettings = Settings.FromJson(www.text);
        }
        catch (ArgumentException)
        {
        }
        // A network error, a parse error or a null result all leave the current settings in place.
        // On success, split play is turned on exactly when crossPlay is false.
        if (fetchedSettings != null)
        {
            settings = fetchedSettings;
            NetworkManagerWiz.Instance().SplitPlay(!settings.crossPlay);
        }
        else
        {
            Debug.LogFormat("\nFetched null settings!\n");
        }

        www.Dispose();
    }

    public void FetchSocial()
    {
        StartCoroutine(_fetchSocial());
    }

    IEnumerator _fetchSocial()
    {
        var headers = new Dictionary<string, string>();
        headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
        headers.Add("Pragma", "no-cache");
        headers.Add("Expires", "0");

        WWW www = new WWW(socialUrl + "?t=" + UnityEngine.Random.value, new byte[1], headers);
        Debug.LogFormat("\nFetching social at '{0}'...\n", www.url);
        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogFormat("\nSocial fetch failure: {0}\n", www.error);
            www.Dispose();
            yield break;
        }

        Social fetchedSocial = null;
        try
        {
            fetchedSocial = Social.FromJson(www.text);
        }
        catch (ArgumentException)
        {
        }
        // The update prompt comes first. Alerts are started here only when no prompt opened;
        // otherwise DismissUpdatePrompt starts them.
        if (fetchedSocial != null)
        {
            social = fetchedSocial;
            UpdateNews();
            if(!DoUpdatePrompts())
                DoAlerts();
        }
        else
        {
            Debug.LogFormat("\nFetched null social!\n");
        }
        www.Dispose();
    }

    public bool DoUpdatePrompts()
    {
        if (dismissedThisRun || social == null || social.updatePrompt == null)
            return false;
        var prompt = social.updatePrompt;
        float thisVersion, onlineVersion;
        // Both versions are compared as numbers after stripping any leading g and r characters.
        // For example, gr1.06 becomes 1.06 and gr1.1 becomes 1.1, which is greater, so the prompt
        // shows. As floats, 1.10 equals 1.1 and ranks below 1.9, and a failed parse shows nothing.
        if (!String.IsNullOrEmpty(prompt.version) && prompt.title != null && prompt.body != null &&
            float.TryParse(NetworkManagerWiz.Instance().GameVersion().TrimStart(new char[] { 'g', 'r' }), NumberStyles.Float, CultureInfo.InvariantCulture, out thisVersion) &&
            float.TryParse(prompt.version.TrimStart(new char[] { 'g', 'r' }), NumberStyles.Float, CultureInfo.InvariantCulture, out onlineVersion) &&
            onlineVersion > thisVersion)
        {
            updateTitle.text = Localizer.Translate(prompt.title);
            updateBody.text = "\n" + Localizer.Translate(prompt.body);
            updateWindow.SetActive(true);
            return true;
        }
        return false;
    }

    public void DismissUpdatePrompt(bool goToStore)
    {
        // After this, DoUpdatePrompts returns false for the rest of the run. The alert chain then
        // starts after the half-second delay in WaitThenDoAlerts.
        dismissedThisRun = true;
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1.0f);
        updateWindow.SetActive(false);
        if (goToStore)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.gunsroyale");
        }
        StartCoroutine(WaitThenDoAlerts());
    }

    public void DoAlerts()
    {
        if (social == null || social.alerts == null || social.alerts.Length == 0)
            return;

        // Works on a sorted copy so social.alerts keeps its order. Alerts go in ascending id, and
        // only the first one above the stored dismissed id that also matches this version is
        // shown. With ids 5, 1 and 3 and id 1 dismissed, alert 3 shows, and after it is dismissed,
        // alert 5.
        List<Social.Alert> alerts = new List<Social.Alert>(social.alerts);
        alerts.Sort((Social.Alert a1, Social.Alert a2) => { return a1.id.CompareTo(a2.id); });
        int dismissedAlertId = PlayerPrefs.GetInt("dismissedAlertId", -1);

        foreach (var alert in alerts)
        {
            // An alert that lists game versions shows only to those versions.
            if (alert.id > dismissedAlertId && (alert.gameVersions == null || alert.gameVersions.Length == 0 || Array.IndexOf(alert.gameVersions, NetworkManagerWiz.Instance().GameVersion()) >= 0))
            {
                currentAlertId = alert.id;
                alertTitle.text = Localizer.Translate(alert.title);
                alertBody.text = "\n" + Localizer.Translate(alert.body);
                alertWindow.SetActive(true);
                return;
            }
        }
    }

    public void DismissAlert()
    {
        alertWindow.SetActive(false);
        // The stored id only ever rises. From then on DoAlerts skips every alert at or below it,
        // including ones never shown because of their version list.
        if (currentAlertId > PlayerPrefs.GetInt("dismissedAlertId", -1))
        {
            PlayerPrefs.SetInt("dismissedAlertId", currentAlertId);
        }
        StartCoroutine(WaitThenDoAlerts());
    }

    IEnumerator WaitThenDoAlerts()
    {
        yield return new WaitForSeconds(0.5f);
        
        DoAlerts();
    }

    public void UpdateNews()
    {
        if (social == null || social.news == null || social.news.Length == 0)
            return;
        
        List<Social.News> news = new List<Social.News>(social.news);
        // Sorts newest first, so news[0] gives the latest date and the panel lists recent items at
        // the top.
        news.Sort((Social.News n1, Social.News n2) => { return DateTime.Compare(n2._date, n1._date); });

        haveLatestNewsDate = true;
        latestNewsDate = news[0]._date;

        string body = "\n";
        foreach (var n in news)
        {
            body += n.Stringify() + "\n";
        }
        newsBody.text = body;

        // With no viewed date saved, every entry counts as unread. Otherwise only entries newer
        // than the saved date count, and if the saved value does not parse the count stays 0. A
        // count of 0 leaves the badge as it was.
        if (!PlayerPrefs.HasKey("viewedNewsDate"))
        {
            newsNotification.SetActive(true);
            notificationCount.text = news.Count.ToString();
        }
        else
        {
            int unread = 0;
            long viewedDateFiletime;
            if (Int64.TryParse(PlayerPrefs.GetString("viewedNewsDate"), out viewedDateFiletime))
            {
                DateTime viewedDate = DateTime.FromFileTime(viewedDateFiletime);
                foreach (var n in news)
                {
                    if (n._date > viewedDate)
                        ++unread;
                }
            }
            if (unread > 0)
            {
                newsNotification.SetActive(true);
                notificationCount.text = unread.ToString();
            }
        }
    }

    public void MarkNewsRead()
    {
        // Saves the newest date only when the badge was showing. The next UpdateNews then counts
        // only entries dated after it.
        if (newsNotification.activeSelf)
        {
            newsNotification.SetActive(false);
            if (haveLatestNewsDate)
            {
                PlayerPrefs.SetString("viewedNewsDate", latestNewsDate.ToFileTime().ToString());
            }
        }
    }
}
