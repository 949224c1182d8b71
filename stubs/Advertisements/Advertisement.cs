// Stand-in for the legacy ads API (UnityEngine.Advertisements): no ad network. Initialize completes on
// a later frame; a placement is then ready whenever no ad is showing; Show plays a "video" for one second
// of frames (logged) and then gives ShowResult.Finished, or Failed at once when nothing is ready.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        const int VIDEO_FRAMES = 30;

        static bool isInitialized, isShowing;

        public static void Initialize(string gameId)
        {
            StandInRunner.Later(() => {
                isInitialized = true;
                Debug.Log("Ads: initialized for " + gameId);
            });
        }

        public static bool IsReady(string placementId = null)
        {
            return isInitialized && !isShowing;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Action<ShowResult> callback = showOptions == null ? null : showOptions.resultCallback;
            if (!IsReady(placementId))
            {
                Debug.Log("Ads: " + placementId + " is not ready");
                if (callback != null) callback(ShowResult.Failed);
                return;
            }
            isShowing = true;
            Debug.Log("Ads: showing " + placementId);
            StandInRunner.Later(() => {
                isShowing = false;
                Debug.Log("Ads: " + placementId + " finished");
                if (callback != null) callback(ShowResult.Finished);
            }, VIDEO_FRAMES);
        }

        internal static void ResetStandIn()
        {
            isInitialized = false;
            isShowing = false;
        }
    }
}
