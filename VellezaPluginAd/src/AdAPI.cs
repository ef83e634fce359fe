/*
 * Wraps the ironSource LevelPlay SDK on Android for rewarded video and turns its listener
 * callbacks into the C# actions of one shared AdAPI. Initialize stores the activity and debug
 * flag, registers that shared instance as the rewarded-video and impression listener, sets consent
 * and metadata, and starts the SDK for rewarded video, so it must run before Pause, Resume or any
 * show. Availability, open, show failure, impressions and dismissals then reach callers through
 * the public actions. On dismissal, _reward and _closed pair the reward with the close in either
 * arrival order.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Ironsource.Mediationsdk;
using Com.Ironsource.Mediationsdk.Config;
using Com.Ironsource.Mediationsdk.ImpressionData;
using Com.Ironsource.Mediationsdk.Integration;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;
using Com.Ironsource.Mediationsdk.Utils;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velleza.Plugin.Ad
{
    public class AdAPI : Java.Lang.Object, ILevelPlayRewardedVideoListener, ILevelPlayImpressionDataListener
    {
        public Action<bool> OnRewardedVideoAvailability;
        private static bool _isDebug;
        private static Activity _activity;
        public Action<int> OnRewardedError;
        public Action<int> OnRewardedDismiss;
        public Action OnRewardedReady;
        public Action OnRewardedOpen;
        public Action OnInterstitialReady;
        public Action<int> OnInterstitialError;
        public Action OnInterstitialAdDismiss;
        public Action<ImpressionData> OnImpression;
        /// <summary>
        /// Holds a reward that arrives before the close until OnAdClosed reports it. For example,
        /// reward 10 followed by close gives one dismiss with 10, then 0 is stored again.
        /// </summary>
        private int _reward;
        /// <summary>
        /// True from a close until the next open, so OnAdRewarded knows whether the close has
        /// already fired. For example, close followed by reward 10 gives a dismiss with 0 and then
        /// a second dismiss with 10.
        /// </summary>
        private bool _closed;

        private static AdAPI _singleton;

        /// <summary>
        /// Lazily creates the one instance that Initialize registers as the SDK listener, so
        /// subscribers must attach their actions to this instance to receive events.
        /// </summary>
        public static AdAPI Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new AdAPI();
                }
                return _singleton;
            }
        }

        public static void SetUserId(string userId)
        {
            IronSource.SetUserId(userId);
        }

        /// <summary>
        /// isDebug only decides whether the SDK's integration check runs against the activity.
        /// </summary>
        public static void Initialize(Activity activity, string appId, bool isDebug = false)
        {
            _isDebug = isDebug;
            _activity = activity;

            ConfigFile.GetConfigFile().SetPluginData("Xamarin", IronSourceUtils.SDKVersion, "13.0");
            IronSource.AddImpressionDataListener(Singleton);
            IronSource.SetLevelPlayRewardedVideoListener(Singleton);

            if (_isDebug)
            {
                IntegrationHelper.ValidateIntegration(activity);
            }

            Com.Ironsource.Adapters.Supersonicads.SupersonicConfig.ConfigObj.ClientSideCallbacks = true;

            IronSource.SetConsent(true);
            IronSource.SetMetaData("do_not_sell", "false");
            IronSource.SetMetaData("is_child_directed", "false");

            IronSource.Init(activity, appId, IronSource.AD_UNIT.RewardedVideo);
            IronSource.ShouldTrackNetworkState(activity, true);
        }

        /// <summary>
        /// Pause and Resume forward the activity lifecycle to the SDK, and do nothing until
        /// Initialize has stored an activity.
        /// </summary>
        public static void Pause()
        {
            if (_activity != null)
            {
                IronSource.OnPause(_activity);
            }
        }

        public static void Resume()
        {
            if (_activity != null)
            {
                IronSource.OnResume(_activity);
            }
        }

        public void ShowRewardedVideo()
        {
            IronSource.ShowRewardedVideo(null);
        }

        /// <summary>
        /// placementName is not used. OnRewardedReady fires on a thread-pool continuation after
        /// about 100 ms rather than from an SDK load result, so handlers that touch UI may need to
        /// switch to the UI thread.
        /// </summary>
        public void LoadRewardedVideo(string placementName)
        {
            // 허위로 호출해줌
            // 다음 프레임 대기
            Task.Delay(100).ContinueWith((t) => {
                OnRewardedReady?.Invoke();
            });
        }

        public void LoadInterstitial(string adId)
        {
        }
        public void ShowInterstitial()
        {
        }

        /// <summary>
        /// Queries the SDK on each read, unlike the ready event raised by LoadRewardedVideo.
        /// </summary>
        public bool IsReady => IronSource.IsRewardedVideoAvailable;

        /// <summary>
        /// Copies the SDK's impression fields into the plugin's ImpressionData. The mediation
        /// network and ad type are fixed constants, ECpm receives the encrypted CPM string, and
        /// Currency is left unset.
        /// </summary>
        public void OnImpressionSuccess(Com.Ironsource.Mediationsdk.ImpressionData.ImpressionData impressionData)
        {
            ImpressionData data = new ImpressionData
            {
                MediationNetwork = "ironsource",
                Revenue = (double)impressionData.Revenue,
                AdNetwork = impressionData.AdNetwork,
                AdUnit = impressionData.AdUnit,
                AdType = "RewardedVideo",
                Country = impressionData.Country,
                Placement = impressionData.Placement,
                ECpm = impressionData.EncryptedCPM
            };
            OnImpression?.Invoke(data);
        }

        public void OnAdAvailable(Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo adInfo)
        {
            OnRewardedVideoAvailability?.Invoke(true);
        }

        public void OnAdUnavailable()
        {
            OnRewardedVideoAvailability?.Invoke(false);
        }

        public void OnAdClicked(Placement placement, Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo adInfo)
        {

        }

        /// <summary>
        /// The reward from OnAdRewarded is reported at close, then cleared so a later unrewarded
        /// view reports zero. A reward that arrives after the close is reported by OnAdRewarded.
        /// </summary>
        public void OnAdClosed(Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo adInfo)
        {
            OnRewardedDismiss?.Invoke(_reward);
            _reward = 0;
            _closed = true;
        }

        /// <summary>
        /// Clearing _closed marks the start of a new view, so a reward that arrives before this
        /// view closes is stored rather than reported at once.
        /// </summary>
        public void OnAdOpened(Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo adInfo)
        {
            _closed = false;
            OnRewardedOpen?.Invoke();
        }

        public void OnAdRewarded(Placement placement, Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo adInfo)
        {
            // The reward may arrive before or after the close callback: before, it is stored for
            // the close; after, the view's dismiss is reported again with it.
            if (_closed)
            {
                OnRewardedDismiss?.Invoke(placement.RewardAmount);
            }
            else
            {
                _reward = placement.RewardAmount;
            }
        }

        public void OnAdShowFailed(IronSourceError error, Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo adInfo)
        {
            OnRewardedError?.Invoke(error.ErrorCode);
        }
    }
}
