/*
 * Runs a timed coin box on the start menu. Each frame, Update fills the timer image from the time
 * left and shows the prize button, the time button or neither. WatchVidForReward opens the box
 * through a rewarded video when ads are on. Otherwise it calls OpenBox, which rolls the prize and
 * starts GiveCoins; GiveCoins pays it out, saves the raised prizeNum and sets a longer next wait.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class RewardBox : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private Animator timeAnim;
    [SerializeField] private Animator availableAnim;
    [SerializeField] private Animator coinAmount;

    [SerializeField] private GameObject availableText;

    [SerializeField] private Button timeButton;
    [SerializeField] private Button prizeButton;

    [SerializeField] private Text timerText;

    [SerializeField] private Image fillTimer;

    [SerializeField] private Text coinPrizeText;

    [SerializeField] private MenuStart startMenuUI;

    int coinPrize;
    bool startMenu;
    /// <summary>
    /// prizeNum counts opened boxes and is kept in PlayerPrefs under prizeNum. It picks both the
    /// fill divisor in Update and the next wait in GiveCoins.
    /// </summary>
    int prizeNum;
    /// <summary>
    /// True from OpenBox until GiveCoins ends. Update uses it to keep the prize button hidden
    /// during the open animation.
    /// </summary>
    bool opening;

    void Start()
    {
        startMenu = true;
        prizeNum = PlayerPrefs.GetInt("prizeNum", 0);
    }

    void Update()
    {
        // Before any box is opened, the fill shows full. The divisors 420, 1200, 3600 and 7200 are
        // 60 times the 7, 20, 60 and 120 that GiveCoins passes to SetNewPrizeTime for the same
        // prizeNum. For example, at prizeNum 2 with 600 left, the fill is 1 - 600/1200 = 0.5, and
        // Clamp01 keeps it within 0 to 1.
        if (prizeNum == 0)
        {
            fillTimer.fillAmount = 1;
        }
        else if (prizeNum == 1)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - WizTimer.Instance().GetTimeLeft() / 420);
        }
        else if (prizeNum == 2)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - WizTimer.Instance().GetTimeLeft() / 1200);
        }
        else if (prizeNum == 3)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - WizTimer.Instance().GetTimeLeft() / 3600);
        }
        else if (prizeNum >= 4)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - WizTimer.Instance().GetTimeLeft() / 7200);
        }

        if (startMenu)
        {
            if(availableText != null)availableText.SetActive(true);
            // The box stays locked until at least one match has been played, the menu tutorial has
            // reached step 2 and a rewarded video can be shown, or ads are off.
            if (GameController.matchesRun == 0 || GameController.menuTutorialStatus < 2 || (AdController.noAds == 0 && !AdController.Instance().IsRewardedVideoAvailable()))
            {
                anim.SetBool("Ready", false);
                availableAnim.SetBool("Ready", false);
                prizeButton.gameObject.SetActive(false);
                timeButton.gameObject.SetActive(false);
            }
            else if(WizTimer.Instance().PrizeAvailable())
            {
                anim.SetBool("Ready", true);
                availableAnim.SetBool("Ready", true);
                prizeButton.gameObject.SetActive(!opening);
                timeButton.gameObject.SetActive(false);
            }
            else
            {
                anim.SetBool("Ready", false);
                availableAnim.SetBool("Ready", false);
                prizeButton.gameObject.SetActive(false);
                timeButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // Off the start menu, the box is shown closed and the available label is hidden.
            anim.SetBool("Ready", false);
            availableText.SetActive(false);
        }
        
    }

    public void WatchVidForReward()
    {
        // With ads on, the box opens only through the rewarded video; with ads off it opens at
        // once.
        if (AdController.noAds == 0)
        {
            AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.PRIZE_BOX_COINS);
        }
        else OpenBox();
    }

    public void OpenBox()
    {
        anim.SetTrigger("Open");
        availableAnim.SetTrigger("Open");
        coinAmount.SetTrigger("Open");
        SoundManager.PlaySound2D(GameSound.Menu_DailyPrize, 1.0f);
        // The integer overload of Random.Range excludes its upper bound, so the prize is 20 to 32
        // coins.
        coinPrize = UnityEngine.Random.Range(20, 33);
        coinPrizeText.text = "+" + coinPrize.ToString();

        opening = true;

        StartCoroutine(GiveCoins());
    }

    IEnumerator GiveCoins()
    {
        yield return new WaitForSeconds(1.75f);
        GameController.GetCoins(coinPrize);
        // prizeNum is raised before the next wait is picked. So the first opening sets 7, the
        // second 20, the third 60, and every later one 120.
        prizeNum++;
        PlayerPrefs.SetInt("prizeNum", prizeNum);
        GameController.Save();
        yield return new WaitForSeconds(1f);
        if(prizeNum == 1)
        {
            WizTimer.Instance().SetNewPrizeTime(7f);
        }
        else if (prizeNum == 2)
        {
            WizTimer.Instance().SetNewPrizeTime(20f);
        }
        else if (prizeNum == 3)
        {
            WizTimer.Instance().SetNewPrizeTime(60f);
        }
        else if (prizeNum >= 4)
        {
            WizTimer.Instance().SetNewPrizeTime(120f);
        }

        CurrencyUI.Instance().UpdateUI();
        startMenuUI.CheckSpendNotification();
        timeAnim.SetTrigger("Check");
        StartCoroutine(ShowTime());
        prizeButton.gameObject.SetActive(false);
        timeButton.gameObject.SetActive(true);
        anim.SetBool("Ready", false);
        availableAnim.SetBool("Ready", false);
        opening = false;
    }

    public void CheckTime()
    {
        // Hiding the time button while ShowTime runs stops repeated presses from stacking
        // coroutines.
        timeButton.gameObject.SetActive(false);
        StartCoroutine(ShowTime());
    }

    IEnumerator ShowTime()
    {
        // Refreshes the countdown text three times over 2.75 seconds, then brings the time button
        // back.
        timerText.text = WizTimer.Instance().GetTimerString();
        yield return new WaitForSeconds(1f);
        timerText.text = WizTimer.Instance().GetTimerString();
        yield return new WaitForSeconds(1f);
        timerText.text = WizTimer.Instance().GetTimerString();
        yield return new WaitForSeconds(0.75f);
        timeButton.gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        startMenu = false;
    }

    public void Activate()
    {
        startMenu = true;
    }
}
