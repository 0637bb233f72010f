using UnityEngine;

/// <summary>
/// Plays the game's 2D sounds, one clip per GameSound in the enum's order; the saved "sound" setting 0
/// mutes them.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager soundManager;

    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] clips;

    void Awake()
    {
        soundManager = this;
    }

    public static void PlaySound2D(GameSound sound, float volume)
    {
        if (PlayerPrefs.GetInt("sound", 1) == 0)
        {
            return;
        }
        soundManager.audioSource.PlayOneShot(soundManager.clips[(int)sound], volume);
    }
}
