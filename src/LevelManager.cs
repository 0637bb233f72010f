using UnityEngine.SceneManagement;

/// <summary>
/// Picks the level that a new room opens in, and loads a level's scene.
/// </summary>
public static class LevelManager
{
    /// <summary>
    /// New rooms open in the queue, where players wait for the match to fill.
    /// </summary>
    public static Level HostLevel()
    {
        return Level.Queue;
    }

    public static void LoadLevel(Level level)
    {
        SceneManager.LoadScene(level.ToString());
    }
}
