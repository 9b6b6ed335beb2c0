// Stand-in for the Unity Ads service (UnityEngine.Advertisements): an ad is always ready; showing
// one prints it and reports that it was watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady() => true;

        public static void Show(ShowOptions _options)
        {
            Debug.Log("[ads] video ad shown to the end");
            _options.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
