// Stand-in for the ad service (UnityEngine.Advertisements): a rewarded video is ready unless the
// setting ADS_NOT_READY=1 says none is loaded, and showing it reports it watched to the end.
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
            return Environment.GetEnvironmentVariable("ADS_NOT_READY") != "1";
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.LogFormat("Showing ad {0}", placementId);
            showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
