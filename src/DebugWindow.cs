using UnityEngine;

/// <summary>
/// The on-screen debug log; each message goes to the engine's log.
/// </summary>
public class DebugWindow : MonoBehaviour
{
    public static void PrintMessage(string message, Color color)
    {
        Debug.Log(message);
    }
}
