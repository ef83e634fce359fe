/*
 * Shows rewarded and interstitial ads for a UI element and turns their outcomes into analytics
 * events and the element's callbacks. A shared static map, set through SetAdMap, turns the
 * element's AdId into the ad unit id that the ad plugin loads. A rewarded load attaches a
 * RewardedAdBehaviour child. That behaviour subscribes to the plugin's rewarded events, moves
 * through loading, show, finish and error states on each Update, and reports back through
 * SendError or CloseRewardedAd. Interstitials use no behaviour and set the plugin's single-valued
 * interstitial handlers directly.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using System;
using System.Collections.Generic;
using Velleza.Plugin.Ad;

namespace Calrario.Module
{
	public class AdModule : UISprite, IBindingContext
	{
		/// <summary>
		/// Shared by every instance; Init enables the element only when this map has at least one
		/// entry.
		/// </summary>
		static Dictionary<string, string> _adMap = new Dictionary<string, string>();
		/// <summary>
		/// Event name for every analytics call from this element; Init falls back to AdId when
		/// AdTier never set it.
		/// </summary>
		string _analyticsAdName;
		AdModel _adModel;
		private int _adTier;

		public Binding Text = new Binding(null);
		public Binding IsEnabled = new Binding(false);
		public Binding isReady = new Binding(false);
		public Binding LastUnitId = new Binding("");

		public string AdId { get; set; }
		public int AdTier
		{
			get
			{
				return _adTier;
			}
			set
			{
				if (_adTier != value)
				{
					_adTier = value;
					// For example AdId "Spin" with tier 2 gives "SpinTier2". The name is set only
					// on a change, so assigning 0 to a fresh instance leaves it unset.
					_analyticsAdName = AdId + String.Format("Tier{0}", _adTier);
				}
			}
		}

		public static void SetAdMap(Dictionary<string, string> map)
		{
			// Stores the reference without copying it, so later edits to the passed dictionary are
			// seen by all elements.
			_adMap = map;
		}

		public Action<Sprite2D> OnReady, OnError, OnDismiss, OnComplete, OnIncomplete;

		void VideoAvailabilityChanged(bool available)
		{
			isReady.Value = available;
		}

		public override void Init()
		{
			base.Init();
			// Seeds readiness from the plugin's current state, then follows availability changes
			// until Dispose unsubscribes.
			isReady.Value = AdAPI.Singleton.IsReady;
			AdAPI.Singleton.OnRewardedVideoAvailability += VideoAvailabilityChanged;
			IsEnabled.Value = _adMap != null && _adMap.Count > 0;

			if (String.IsNullOrEmpty(_analyticsAdName))
			{
				_analyticsAdName = AdId;
			}
			_adModel = AdModel.Get(AdId);
			if (_adModel != null)
			{
				Text.Value = _adModel.Text;
			}
		}

		public void LoadRewardedVideo()
		{
			// Only one rewarded load runs at a time; a call while a RewardedAdBehaviour is
			// attached does nothing.
			if (HasBehaviour<RewardedAdBehaviour>())
			{
				return;
			}
			// The indexer throws KeyNotFoundException when AdId is not a key; a mapped null or
			// empty id throws ArgumentNullException instead.
			var adUnitId = _adMap[AdId];
			if (String.IsNullOrEmpty(adUnitId))
			{
				throw new ArgumentNullException("WRONG AD ID");
			}
			LastUnitId.Value = adUnitId;
			AddBehaviour(new RewardedAdBehaviour(adUnitId));
		}

		public void LoadInterstitialVideo()
		{
			// The error, dismiss and ready handlers are replaced on each call, so loading again
			// reports each result once.
			AdAPI.Singleton.OnInterstitialError = (error) =>
			{
				Analytics.Singleton.TrackAds(_analyticsAdName, String.Format("Error-{0}", error));
				OnError?.Invoke(this);
			};

			AdAPI.Singleton.OnInterstitialAdDismiss = () =>
			{
				// Interstitial dismissal is tracked as success, and no OnDismiss or OnComplete
				// callback fires for interstitials.
				Analytics.Singleton.TrackAds(_analyticsAdName, "Success");
			};

			// The ad is shown as soon as the plugin reports it ready, and OnReady fires after the
			// show call.
			AdAPI.Singleton.OnInterstitialReady = () =>
			{
				AdAPI.Singleton.ShowInterstitial();
				OnReady?.Invoke(this);
			};

			var adUnitId = _adMap[AdId];
			if (String.IsNullOrEmpty(adUnitId))
			{
				throw new ArgumentNullException("WRONG AD ID");
			}
			LastUnitId.Value = adUnitId;
			AdAPI.Singleton.LoadInterstitial(adUnitId);
		}

		internal void SendError(int errorCode)
		{
			Analytics.Singleton.TrackAds(_analyticsAdName, String.Format("Error-{0}", errorCode));
			OnError?.Invoke(this);
		}
		/// <summary>
		/// Called by RewardedAdBehaviour once the ad finished and the game network is connected. A
		/// positive reward counts as completed, and revenue above zero is sent with eight decimals,
		/// so 0.0123 becomes "0.01230000". A zero or negative reward counts as cancelled. OnDismiss
		/// fires last in both cases.
		/// </summary>
		internal void CloseRewardedAd(int reward, double adRevenue = 0)
		{
			if (reward > 0)
			{
				if (adRevenue > 0)
				{
					GameNetwork.sendPlayerEvent("AdRevenueData", adRevenue.ToString("0.00000000"));
				}
				Analytics.Singleton.TrackAds(_analyticsAdName, "Success");
				OnComplete?.Invoke(this);
			}
			else
			{
				OnIncomplete?.Invoke(this);
				Analytics.Singleton.TrackAds(_analyticsAdName, "Cancelled");
			}
			OnDismiss?.Invoke(this);
		}

		public override void Dispose()
		{
			AdAPI.Singleton.OnRewardedVideoAvailability -= VideoAvailabilityChanged;
		}
	}
	/// <summary>
	/// Drives one rewarded load from request to outcome. Plugin events only set the state fields.
	/// Update acts on those fields each frame and returns false to end the behaviour once the
	/// result has gone to the parent AdModule.
	/// </summary>
	public class RewardedAdBehaviour : Behaviour
	{
		private const int _stateLoading = 1;
		private const int _stateError = 2;
		private const int _stateShow = 3;
		private const int _stateFinish = 4;
		/// <summary>
		/// Loading timeout, in milliseconds of Platform.RealTime.
		/// </summary>
		private const long _waitThreshHold = 25 * 1000;

		private int _state;
		private int _errorCode;
		private int _reward;
		private string _adId;
		private AdModule _adModule;
		private long _savedTime;
		private double _adRevenue;

		public RewardedAdBehaviour(string AdId)
		{
			_adId = AdId;
		}

		public override void Init()
		{
			base.Init();
			// The parent must be an AdModule, or the cast throws.
			_adModule = (AdModule)Parent;
			AdAPI.Singleton.OnRewardedError += OnRewardedError;
			AdAPI.Singleton.OnRewardedDismiss += OnRewardedDismiss;
			AdAPI.Singleton.OnRewardedReady += OnRewardedReady;
			AdAPI.Singleton.OnRewardedOpen += OnRewardedOpen;
			AdAPI.Singleton.OnImpression += OnImpression;
			// The timeout clock starts at the moment the load is requested.
			_state = _stateLoading;
			_savedTime = Platform.RealTime;
			AdAPI.Singleton.LoadRewardedVideo(_adId);
		}

		private void OnRewardedOpen()
		{
			Analytics.Singleton.TrackRewardedVideoShow();
		}

		private void OnImpression(ImpressionData impressionData)
		{
			var adData = new Dictionary<string, string>
			{
				{ "Currency", impressionData.Currency },
				{ "AdNetwork", impressionData.AdNetwork },
				{ "AdUnit", impressionData.AdUnit },
				{ "AdType", impressionData.AdType },
				{ "Country", impressionData.Country },
				{ "Placement", impressionData.Placement },
				{ "ECpm", impressionData.ECpm }
			};
			// A null or empty currency is reported as USD.
			var adParams = new Dictionary<string, string>
			{
				{"ad_platform", impressionData.MediationNetwork},
				{"ad_source", impressionData.AdNetwork},
				{"ad_unit_name", impressionData.AdUnit},
				{"ad_format", impressionData.AdType},
				{"currency", String.IsNullOrEmpty(impressionData.Currency) ? "USD" : impressionData.Currency},
			};
			Analytics.Singleton.LogFirebaseRevenueEvent("ad_impression", adParams, impressionData.Revenue);
			Analytics.Singleton.LogFirebaseRevenueEvent("custom_ad_impression", adParams, impressionData.Revenue);
			// Only the latest impression's revenue is kept; it is passed to CloseRewardedAd when
			// the ad closes.
			_adRevenue = impressionData.Revenue;
		}

		private void OnRewardedError(int error)
		{
			_errorCode = error;
			_state = _stateError;
		}
		private void OnRewardedDismiss(int reward)
		{
			_reward = reward;
			_state = _stateFinish;
		}

		private void OnRewardedReady()
		{
			// The show state has no case in Update, so once shown the behaviour waits without a
			// timeout for dismiss or error.
			_state = _stateShow;
			AdAPI.Singleton.ShowRewardedVideo();
		}

		public override bool Update(float time)
		{
			switch (_state)
			{
				case _stateLoading:
					// For example, a load requested at 1,000 ms times out once RealTime passes
					// 26,000, reported as error code -100.
					if (Platform.RealTime - _savedTime > _waitThreshHold) // 25 s
					{
						_errorCode = -100;
						_state = _stateError;
					}
					break;
				case _stateError:
					// Reports the error, then returns false to end the behaviour.
					_adModule.SendError(_errorCode);
					return false;
				case _stateFinish:
					// A finished ad waits until the game network is connected before the result is
					// handed over. If the network is killed, the result becomes error -100 and is
					// reported on the next Update.
					if (GameNetwork.I.IsKilled())
					{
						_errorCode = -100;
						_state = _stateError;
					}
					else if (GameNetwork.I.IsConnected())
					{
						_adModule.CloseRewardedAd(_reward,_adRevenue);
						return false;
					}
					break;
			}
			return true;
		}

		public override void Dispose()
		{
			// Removes every plugin handler added in Init, so plugin events stop reaching this
			// behaviour once it ends.
			AdAPI.Singleton.OnRewardedError -= OnRewardedError;
			AdAPI.Singleton.OnRewardedDismiss -= OnRewardedDismiss;
			AdAPI.Singleton.OnRewardedReady -= OnRewardedReady;
			AdAPI.Singleton.OnRewardedOpen -= OnRewardedOpen;
			AdAPI.Singleton.OnImpression -= OnImpression;

			base.Dispose();
		}
	}
}
