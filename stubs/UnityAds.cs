// Stand-in for the ad service (UnityEngine.Advertisements): a rewarded video is always ready, and
// showing it reports it watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.LogFormat("Showing ad {0}", placementId);
            showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
