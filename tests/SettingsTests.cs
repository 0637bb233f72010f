/*
 * Checks how ServerSideSettings takes in settings and social content passed to Serve. Fetched JSON
 * overrides only the fields it names, while failed or repeated fetches keep the current values.
 * News is sorted newest first with relative dates, localized titles and an unread count. Alerts
 * show one at a time and stay dismissed, and an update prompt comes before them only for certain
 * version strings. The News, Alert and Prompt helpers build the social objects whose JSON is
 * handed to Serve.
 */
using System;
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>Server-side settings and social content, fetched from a server on this machine.</summary>
public class SettingsTests : GameTest
{
    /// <summary>
    /// Dates the item daysAgo before now; the Spanish title is optional and the body is English
    /// only.
    /// </summary>
    private static ServerSideSettings.Social.News News(double daysAgo, string title, string spanishTitle = null)
    {
        ServerSideSettings.Social.News news = new ServerSideSettings.Social.News();
        news._date = DateTime.Now.AddDays(-daysAgo);
        news.title = new Localizer.Entry { english = title, spanish = spanishTitle };
        news.body = new Localizer.Entry { english = title + " body" };
        return news;
    }

    private static ServerSideSettings.Social.Alert Alert(int id)
    {
        return new ServerSideSettings.Social.Alert { id = id, title = new Localizer.Entry { english = "Alert " + id }, body = new Localizer.Entry { english = "Body " + id } };
    }

    private static ServerSideSettings.Social.UpdatePrompt Prompt(string version)
    {
        return new ServerSideSettings.Social.UpdatePrompt { version = version, title = new Localizer.Entry { english = "Update" }, body = new Localizer.Entry { english = "Get it" } };
    }

    [Fact]
    public void FetchedSettingsReplaceTheDefaults()
    {
        // Only maxPlayers and crossPlay are sent, so weaponDropRate keeps its default 2.2, and
        // crossPlay false yields the "_AND" game version.
        Serve("{\"maxPlayers\": 6, \"crossPlay\": false}", null);
        Run("wait 1");
        Assert.Equal(6, ServerSideSettings.settings.maxPlayers);
        Assert.Equal(2.2f, ServerSideSettings.settings.weaponDropRate);
        Assert.Equal("0.1_AND", NetworkManagerWiz.Instance().GameVersion());
        Run("NetworkManager.JoinRandomGame", "wait 1");
        Assert.Equal(6, PhotonNetwork.room.MaxPlayers);
        // Inside a room, CurrentSettings returns roomSettings, whose MaxPlayers of 6 comes from
        // the fetched value.
        Assert.Same(ServerSideSettings.roomSettings, ServerSideSettings.CurrentSettings());
    }

    [Fact]
    public void FailedOrTooEarlyFetchesKeepWhatIsThere()
    {
        // With nothing served the fetch fails and the default of 14 stays; a second FetchSettings
        // false within the second logs no new fetch.
        Run("wait 1");
        Assert.Contains("Settings fetch failure", Log);
        Assert.Equal(14, ServerSideSettings.settings.maxPlayers);
        Run("ServerSideSettings.FetchSettings false", "wait 1");
        Assert.Equal(1, Count(Log, "Fetching server side settings"));

        ServerSideSettings.Settings settings = new ServerSideSettings.Settings { maxPlayers = 9, sms = new[] { "x" } };
        // Settings survive a ToJson and FromJson round trip field for field.
        Assert.Equal(JsonUtility.ToJson(settings), JsonUtility.ToJson(ServerSideSettings.Settings.FromJson(settings.ToJson())));
        // Parsing an empty string leaves roomSettings as the very same object as the global
        // settings.
        ServerSideSettings.ParseRoomSettings("");
        Assert.Same(ServerSideSettings.settings, ServerSideSettings.roomSettings);
    }

    [Fact]
    public void NewsIsSortedDatedTranslatedAndCountedUnread()
    {
        // Items aged 3.5, 0 and 1.5 days are served out of order. Under a Spanish UI culture,
        // "Viejo" replaces the title that has a Spanish form, while the date labels stay English.
        // The culture is reset in finally so later tests are unaffected.
        ServerSideSettings.Social social = new ServerSideSettings.Social { news = new[] { News(3.5, "Old", "Viejo"), News(0, "New"), News(1.5, "Mid") } };
        Serve(null, social.ToJson());
        CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
        try
        {
            Run("wait 1");
        }
        finally
        {
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        }
        string body = TextOf("NewsBody");
        // A gap of 1.5 days shows as Yesterday and 3.5 days as "3 days ago".
        Assert.True(body.IndexOf("New <size=12>(Today)") < body.IndexOf("Mid <size=12>(Yesterday)"));
        Assert.True(body.IndexOf("(Yesterday)") < body.IndexOf("Viejo <size=12>(3 days ago)"));
        Assert.Equal("3", TextOf("NewsCount"));

        Run("ServerSideSettings.MarkNewsRead");
        Assert.False(Shown("NewsBadge"));
        // With viewedNewsDate one day back as a file time, only the item from today counts as
        // unread.
        PlayerPrefs.SetString("viewedNewsDate", DateTime.Now.AddDays(-1).ToFileTime().ToString());
        Restart();
        Run("wait 1");
        Assert.Equal("1", TextOf("NewsCount"));
    }

    [Fact]
    public void AlertsShowOneAtATimeAndNeverComeBack()
    {
        // Alerts are served as ids 5 then 2 but shown lowest id first.
        Serve(null, new ServerSideSettings.Social { news = new ServerSideSettings.Social.News[0], alerts = new[] { Alert(5), Alert(2) } }.ToJson());
        Run("wait 1");
        Assert.Equal("Alert 2", TextOf("AlertTitle"));
        // Dismissing hides the window within 0.4 seconds, the next alert appears 0.2 seconds
        // later, and the dismissed id 2 is stored.
        Run("ServerSideSettings.DismissAlert", "wait 0.4");
        Assert.False(Shown("AlertWindow"));
        Run("wait 0.2");
        Assert.Equal("Alert 5", TextOf("AlertTitle"));
        Assert.Equal(2, PlayerPrefs.GetInt("dismissedAlertId"));
        Run("ServerSideSettings.DismissAlert", "wait 1");
        Assert.False(Shown("AlertWindow"));
        // After both alerts are dismissed, a restart shows none.
        Restart();
        Run("wait 1");
        Assert.False(Shown("AlertWindow"));
    }

    [Fact]
    public void UpdatePromptShowsForANewerVersionThenTheAlerts()
    {
        // A "gr0.2" prompt appears before the alert; dismissing it with true opens the store page
        // and then lets the alert show.
        Serve(null, new ServerSideSettings.Social { news = new ServerSideSettings.Social.News[0], alerts = new[] { Alert(1) }, updatePrompt = Prompt("gr0.2") }.ToJson());
        Run("wait 1");
        Assert.Equal("Update", TextOf("UpdateTitle"));
        Assert.False(Shown("AlertWindow"));
        Run("ServerSideSettings.DismissUpdatePrompt true", "wait 1");
        Assert.Contains("Opening URL https://play.google.com/store/apps/details?id=", Log);
        Assert.False(Shown("UpdateWindow"));
        Assert.True(Shown("AlertWindow"));
        Assert.False(ServerSideSettings.Instance().DoUpdatePrompts());

        // Neither "r0.1" nor "g0.x" makes DoUpdatePrompts return true.
        foreach (string version in new[] { "r0.1", "g0.x" })
        {
            Restart();
            ServerSideSettings.social.updatePrompt = Prompt(version);
            Assert.False(ServerSideSettings.Instance().DoUpdatePrompts());
        }
    }
}
