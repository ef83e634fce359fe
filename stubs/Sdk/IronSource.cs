// Stand-in for the IronSource mediation SDK binding (Com.Ironsource.*): a rewarded video that is always ready and always watched, no network.
using System.Collections.Generic;
using Android.App;
using Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;
using Stubs.Sdk;

namespace Com.Ironsource.Mediationsdk
{
    /// <summary>Init makes a rewarded video available; showing it opens, records an impression, rewards and closes.</summary>
    public static class IronSource
    {
        public enum AD_UNIT
        {
            RewardedVideo,
        }

        /// <summary>The reward each watched video gives.</summary>
        public static int RewardAmount = 1;

        static ILevelPlayRewardedVideoListener rewardedListener;
        static readonly List<ILevelPlayImpressionDataListener> impressionListeners = new List<ILevelPlayImpressionDataListener>();

        public static bool IsRewardedVideoAvailable { get; private set; }

        /// <summary>
        /// This and the setters below have empty bodies, so user id, consent, metadata, network
        /// tracking and pause or resume change nothing here, unlike the SDK.
        /// </summary>
        public static void SetUserId(string userId) { }
        /// <summary>A listener added again is kept once.</summary>
        public static void AddImpressionDataListener(ILevelPlayImpressionDataListener listener)
        {
            if (!impressionListeners.Contains(listener))
                impressionListeners.Add(listener);
        }
        public static void SetLevelPlayRewardedVideoListener(ILevelPlayRewardedVideoListener listener) => rewardedListener = listener;
        public static void SetConsent(bool consent) { }
        public static void SetMetaData(string key, string value) { }
        public static void ShouldTrackNetworkState(Activity activity, bool track) { }
        public static void OnPause(Activity activity) { }
        public static void OnResume(Activity activity) { }

        /// <summary>
        /// The app key and ad unit are ignored and no ad is loaded over the network; the video is
        /// marked available at once and announced on the UI thread.
        /// </summary>
        public static void Init(Activity activity, string appKey, AD_UNIT adUnit)
        {
            IsRewardedVideoAvailable = true;
            UiThread.Post(() => rewardedListener?.OnAdAvailable(new AdInfo()));
        }

        public static void ShowRewardedVideo(string placementName)
        {
            var placement = new Placement { PlacementName = placementName ?? "DefaultRewardedVideo", RewardAmount = RewardAmount };
            var adInfo = new AdInfo();
            UiThread.Post(() =>
            {
                if (!IsRewardedVideoAvailable)
                {
                    rewardedListener?.OnAdShowFailed(new IronSourceError { ErrorCode = 509 }, adInfo);
                    return;
                }
                rewardedListener?.OnAdOpened(adInfo);
                // Every impression carries the same fixed values, where the SDK reports data from
                // each actual show.
                var impression = new Com.Ironsource.Mediationsdk.ImpressionData.ImpressionData
                {
                    Revenue = 0.01,
                    AdNetwork = "ironsource",
                    AdUnit = "rewarded_video",
                    Country = "TR",
                    Placement = placement.PlacementName,
                    EncryptedCPM = "stub-ecpm",
                };
                foreach (var listener in impressionListeners)
                    listener.OnImpressionSuccess(impression);
                rewardedListener?.OnAdRewarded(placement, adInfo);
                rewardedListener?.OnAdClosed(adInfo);
            });
        }
    }
}

namespace Com.Ironsource.Mediationsdk.Config
{
    public class ConfigFile
    {
        static readonly ConfigFile instance = new ConfigFile();

        public static ConfigFile GetConfigFile() => instance;

        public void SetPluginData(string pluginType, string pluginVersion, string pluginFrameworkVersion) { }
    }
}

namespace Com.Ironsource.Mediationsdk.Utils
{
    public static class IronSourceUtils
    {
        public const string SDKVersion = "7.3.0";
    }
}

namespace Com.Ironsource.Mediationsdk.Integration
{
    public static class IntegrationHelper
    {
        /// <summary>
        /// Only prints a line; the SDK's helper checks each ad network's adapters and reports them
        /// in the log.
        /// </summary>
        public static void ValidateIntegration(Activity activity) => System.Console.WriteLine("ironsource: integration is a stand-in");
    }
}

namespace Com.Ironsource.Adapters.Supersonicads
{
    public class SupersonicConfig
    {
        public static SupersonicConfig ConfigObj { get; } = new SupersonicConfig();

        public bool ClientSideCallbacks { get; set; }
    }
}

namespace Com.Ironsource.Mediationsdk.ImpressionData
{
    public class ImpressionData
    {
        public double Revenue { get; set; }
        public string AdNetwork { get; set; }
        public string AdUnit { get; set; }
        public string Country { get; set; }
        public string Placement { get; set; }
        public string EncryptedCPM { get; set; }
    }
}

namespace Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility
{
    public class AdInfo { }
}

namespace Com.Ironsource.Mediationsdk.Model
{
    public class Placement
    {
        public string PlacementName { get; set; }
        public int RewardAmount { get; set; }
    }
}

namespace Com.Ironsource.Mediationsdk.Logger
{
    public class IronSourceError
    {
        public int ErrorCode { get; set; }
    }
}

namespace Com.Ironsource.Mediationsdk.Sdk
{
    public interface ILevelPlayRewardedVideoListener
    {
        void OnAdAvailable(AdInfo adInfo);
        void OnAdUnavailable();
        void OnAdClicked(Placement placement, AdInfo adInfo);
        void OnAdClosed(AdInfo adInfo);
        void OnAdOpened(AdInfo adInfo);
        void OnAdRewarded(Placement placement, AdInfo adInfo);
        void OnAdShowFailed(IronSourceError error, AdInfo adInfo);
    }

    public interface ILevelPlayImpressionDataListener
    {
        void OnImpressionSuccess(Com.Ironsource.Mediationsdk.ImpressionData.ImpressionData impressionData);
    }
}
