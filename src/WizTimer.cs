using System;
using UnityEngine;

/// <summary>
/// The time of the next free prize, on UnbiasedTime's clock, saved so that it holds across restarts.
/// </summary>
public class WizTimer : MonoBehaviour
{
    private static WizTimer wizTimer;
    private DateTime prizeTime;

    public static WizTimer Instance()
    {
        return wizTimer;
    }

    void Awake()
    {
        wizTimer = this;
        long saved;
        prizeTime = long.TryParse(PlayerPrefs.GetString("prizeTime"), out saved) ? DateTime.FromBinary(saved) : DateTime.MinValue;
    }

    public void SetNewPrizeTime(float minutes)
    {
        prizeTime = UnbiasedTime.Instance.Now().AddMinutes(minutes);
        PlayerPrefs.SetString("prizeTime", prizeTime.ToBinary().ToString());
    }

    /// <summary>
    /// Seconds until the prize is due, and 0 once it is.
    /// </summary>
    public float GetTimeLeft()
    {
        return (float)Math.Max(0, (prizeTime - UnbiasedTime.Instance.Now()).TotalSeconds);
    }

    public bool PrizeAvailable()
    {
        return GetTimeLeft() <= 0;
    }

    public string GetTimerString()
    {
        TimeSpan left = TimeSpan.FromSeconds(Math.Ceiling(GetTimeLeft()));
        return string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
    }
}
