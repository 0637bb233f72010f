/*
 * Raises the static isSharing flag for five seconds after each Share call. A new call stops the
 * pending reset and restarts the full five seconds.
 */
using UnityEngine;
using System.Collections;

public class ShareButton : MonoBehaviour
{
    public static bool isSharing = false;

    public void Share()
    {
        isSharing = true;
        StopAllCoroutines();
        StartCoroutine(WaitThenSetNotSharing());
    }

    IEnumerator WaitThenSetNotSharing()
    {
        yield return new WaitForSeconds(5f);
        isSharing = false;
    }
}
