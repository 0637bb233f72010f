using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded videos, and the no-ads flag as saved: no purchase is made here.
/// </summary>
public class AdController : MonoBehaviour
{
    public enum RewardID
    {
        PRIZE_BOX_COINS
    }

    private const string rewardedPlacement = "rewardedVideo";
    private static AdController adController;
    public static int noAds;

    [SerializeField] private RewardBox rewardBox;

    public static AdController Instance()
    {
        return adController;
    }

    void Awake()
    {
        adController = this;
        noAds = PlayerPrefs.GetInt("noAds", 0);
    }

    public bool IsRewardedVideoAvailable()
    {
        return Advertisement.IsReady(rewardedPlacement);
    }

    /// <summary>
    /// Only a video watched to the end gives its reward.
    /// </summary>
    public void ShowRewardedVideoAd(RewardID reward)
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = delegate (ShowResult result)
        {
            if (result == ShowResult.Finished && reward == RewardID.PRIZE_BOX_COINS)
            {
                rewardBox.OpenBox();
            }
        };
        Advertisement.Show(rewardedPlacement, options);
    }
}
