/*
 * Controls the settings panel: opening it, backing out of its info and help pages, and playing the
 * menu sounds. Start puts each toggle that is off into its off position by playing its slide-off
 * animation.
 */
using UnityEngine;

public class SettingsMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject settingsBG;

    [SerializeField]
    private GameObject info;

    [SerializeField]
    private GameObject help;

    [SerializeField]
    private GameObject mainFrame;

    [SerializeField]
    private Animation soundToggleAnim;

    [SerializeField]
    private Animation aimAssistToggleAnim;

    [SerializeField]
    private Animation inviteToggleAnim;

    [SerializeField] private GameObject noAdButton;

    private void Start()
    {
        // Sound counts as on unless the saved sound value is 0; aim assist and invites follow the
        // GameController flags.
        if(PlayerPrefs.GetInt("sound", 1) == 0)
        soundToggleAnim.Play("toggleSlideOff");

        if (!GameController.aimAssist)
            aimAssistToggleAnim.Play("toggleSlideOff");

        if (!GameController.gameInvites)
            inviteToggleAnim.Play("toggleSlideOff");
    }

    public void Toggle()
    {
        // The no-ads button is refreshed on every open, so it matches the current noAds value.
        CheckNoAds();
        settingsBG.SetActive(true);
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1.0f);
    }

    public void Dismiss()
    {
        // Backs out one level. An open info or help page returns to the main frame, and the whole
        // panel closes only from the main frame.
        if (info.activeSelf)
        {
            info.SetActive(false);
            mainFrame.SetActive(true);
            SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
        }
        else if (help.activeSelf)
        {
            help.SetActive(false);
            mainFrame.SetActive(true);
            SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
        }
        else
        {
            settingsBG.SetActive(false);
            SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
        }
    }

    public void MenuForward()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1.0f);
    }
    
    public void MenuBack()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
    }


    public void RestorePurchases()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);
    }
    

    public void CheckNoAds()
    {
        // Only a noAds value of exactly 1 hides the button; any other value shows it.
        if (AdController.noAds == 1)
        {
            noAdButton.SetActive(false);
        }
        else noAdButton.SetActive(true);
    }
}
