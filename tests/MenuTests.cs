/*
 * Drives the main menu through GameTest's Run command strings and checks the effects on shown
 * objects, UI text, PlayerPrefs and the log. It covers the reward box unlocking and paying out,
 * the growing wait between boxes, the settings window's saved toggles and two-step close, the
 * scores list swapping places with input, and notification scheduling. Each test sets static state
 * on GameController, AdController or the environment before the wait that lets the menu react, so
 * that order matters.
 */
using System;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

/// <summary>The menu's reward box, settings, scores and notifications.</summary>
public class MenuTests : GameTest
{
    [Fact]
    public void RewardBoxUnlocksAndOpensThroughAVideo()
    {
        // On a fresh start neither box button shows; the box needs one finished match and menu
        // tutorial status 2, followed by another wait before the menu notices them.
        Run("wait 1");
        Assert.False(Shown("PrizeButton") || Shown("TimeButton"));
        GameController.matchesRun = 1;
        GameController.menuTutorialStatus = 2;
        Run("wait 1");
        Assert.True(Shown("PrizeButton"));
        Assert.True(Find<Animator>("BoxAnim").GetBool("Ready"));

        // The three-second wait lets the ad and reward finish; the payout must fall between 20 and
        // 32 coins, be saved to PlayerPrefs and appear on both coin labels.
        Run("RewardBox.WatchVidForReward", "wait 3");
        Assert.Contains("Showing ad", Log);
        Assert.InRange(GameController.coins, 20, 32);
        Assert.Equal(GameController.coins, PlayerPrefs.GetInt("coins"));
        Assert.Equal(GameController.coins.ToString(), TextOf("CoinText"));
        Assert.Equal("+" + GameController.coins, TextOf("CoinPrizeText"));
        Assert.True(Shown("TimeButton") && !Shown("PrizeButton"));
        // After the first box the timer restarts at seven minutes (420 seconds), with five seconds
        // of slack for the wait.
        Assert.InRange(WizTimer.Instance().GetTimeLeft(), 415, 420);
        Assert.Equal("0:07:00", TextOf("TimerText"));
        // Forcing 3.5 seconds left must leave the fill image half full, compared to two decimal
        // places.
        WizTimer.Instance().SetNewPrizeTime(3.5f);
        Run("wait 0.1");
        Assert.Equal(0.5f, Find<UnityEngine.UI.Image>("FillTimer").fillAmount, 2);
    }

    [Fact]
    public void EachBoxWaitsLongerUpToTwoHours()
    {
        GameController.matchesRun = 1;
        GameController.menuTutorialStatus = 2;
        // With ads removed and reported not ready, every box still opens without an ad, so each
        // wait step can be checked quickly.
        AdController.noAds = 1;
        Environment.SetEnvironmentVariable("ADS_NOT_READY", "1");
        Run("wait 1");
        Assert.True(Shown("PrizeButton"));
        // Waits for boxes one to five are 7, 20 and 60 minutes and then 120; the fifth repeats the
        // 120 cap, and prizeNum ends at 5.
        foreach (int minutes in new[] { 7, 20, 60, 120, 120 })
        {
            // Zeroing the timer makes the next box available at once.
            WizTimer.Instance().SetNewPrizeTime(0);
            Run("RewardBox.WatchVidForReward", "wait 3");
            Assert.InRange(WizTimer.Instance().GetTimeLeft(), minutes * 60 - 5, minutes * 60);
        }
        Assert.DoesNotContain("Showing ad", Log);
        Assert.Equal(5, PlayerPrefs.GetInt("prizeNum"));
    }

    [Fact]
    public void SettingsMenuShowsSavedTogglesAndClosesStepByStep()
    {
        // All toggles are saved off and ads removed before Restart, so the menu reads these values
        // at startup.
        PlayerPrefs.SetInt("sound", 0);
        PlayerPrefs.SetInt("aimAssist", 0);
        PlayerPrefs.SetInt("gameInvites", 0);
        PlayerPrefs.SetInt("noAds", 1);
        Restart();
        Run("Settings.Toggle");
        // Each toggle plays its off slide, the no-ads button stays hidden and no menu sound is
        // logged while sound is 0.
        Assert.True(Find<Animation>("SoundToggle").IsPlaying("toggleSlideOff"));
        Assert.True(Find<Animation>("AimAssistToggle").IsPlaying("toggleSlideOff"));
        Assert.True(Find<Animation>("InviteToggle").IsPlaying("toggleSlideOff"));
        Assert.False(Shown("NoAdsButton"));
        Assert.DoesNotContain("Sound Menu", Log);

        // Turning sound on and clearing noAds change what the second opening shows.
        PlayerPrefs.SetInt("sound", 1);
        AdController.noAds = 0;
        Run("Settings.Toggle");
        Assert.True(Shown("NoAdsButton"));
        Assert.Contains("Sound Menu_Forward", Log);
        GameObject.Find("MainFrame").SetActive(false);
        // With the info panel open and the main frame hidden, the first Dismiss only returns to
        // the main frame and the second closes the window; each plays the back sound.
        GameObject.Find("SettingsWindow").transform.GetChild(1).gameObject.SetActive(true); // the info panel
        Run("Settings.Dismiss");
        Assert.True(Shown("MainFrame") && Shown("SettingsWindow"));
        Run("Settings.Dismiss");
        Assert.False(Shown("SettingsWindow"));
        Assert.Equal(2, Count(Log, "Sound Menu_Back"));
    }

    [Fact]
    public void ScoresButtonOpensTheListAndTurnsInputOff()
    {
        Run("Scores.OnPressed");
        Assert.True(Shown("ScoresList"));
        Assert.False(Shown("InputManager"));
        Run("Scores.OnPressed");
        Assert.False(Shown("ScoresList"));
        Assert.True(Shown("InputManager"));
    }

    [Fact]
    public void NotificationsAreScheduledAndCancelled()
    {
        // The scheduled list is static, so it is cleared first; return notifications come at 7 and
        // 30 days, and the box notification adds a third.
        NotificationManager.Scheduled.Clear();
        Run("Notifications.SetUpReturnNotifications");
        Assert.Equal(TimeSpan.FromDays(7), NotificationManager.Scheduled[0].Key);
        Assert.Equal(TimeSpan.FromDays(30), NotificationManager.Scheduled[1].Key);
        Run("Notifications.SetLocalNotification \"Box ready\" 60");
        Assert.Equal(3, NotificationManager.Scheduled.Count);
        Run("Notifications.CancelAllNotifications");
        Assert.Empty(NotificationManager.Scheduled);
    }
}
