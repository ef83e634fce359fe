/*
 * Keeps one shared Analytics instance in Singleton, which stays null until Setup runs. Each track
 * method builds a new string dictionary on every call and passes it to LogAppCenterEvent. All
 * track methods are virtual, so an instance installed through Setup can override any of them one
 * by one. Notification.ShowFriend calls Analytics.Singleton.LogError directly, so Setup has to run
 * before that path is reached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Calrario.Model;
using Velleza;
using Velleza.Plugin.Billing;
using Velleza.Plugin.Facebook;
using Velleza.Plugin.FireBase;

namespace Calrario
{
    /// <summary>
    /// Usage tracking. The track methods send AppCenter events with string parameters, errors go
    /// to the AppCenter logger, revenue to Firebase and level-ups to Facebook. Setup installs the
    /// game's subclass as Singleton.
    /// </summary>
    public class Analytics
    {
        public static Analytics Singleton { get; private set; }

        public static void Setup(Analytics analytics)
        {
            // There is no guard here, so a second call replaces the earlier instance.
            Singleton = analytics;
        }

        /// <summary>
        /// The event is handed to the AppCenter plugin.
        /// </summary>
        protected void LogAppCenterEvent(string name, Dictionary<string, string> properties)
        {
            Velleza.Plugin.AppCenter.Logger.LogEvent(name, properties);
        }

        public void LogError(Exception exception, Dictionary<string, string> extra = null)
        {
            // A null extra becomes an empty dictionary, so the logger always receives a map.
            Velleza.Plugin.AppCenter.Logger.LogError(exception, extra ?? new Dictionary<string, string>());
        }

        /// <summary>
        /// Logs the Firebase event with the parameters and the revenue as "value".
        /// </summary>
        public void LogFirebaseRevenueEvent(string name, Dictionary<string, string> parameters, double revenue)
        {
            // The parameters are copied into a new dictionary, so the caller's map is left
            // unchanged. Invariant culture keeps the decimal point, so 1.99 is written as "1.99"
            // and never "1,99". If parameters already holds a "value" key, Add throws.
            FireBaseHelper.LogEvent(name, new Dictionary<string, string>(parameters) { { "value", revenue.ToString(CultureInfo.InvariantCulture) } });
        }

        /// <summary>
        /// result is "Success", "Cancelled" or "Error-&lt;code&gt;".
        /// </summary>
        public virtual void TrackAds(string adName, string result)
        {
            // The ad name itself is the event name, so each ad placement shows up as a separate
            // event.
            LogAppCenterEvent(adName, new Dictionary<string, string> { { "Result", result } });
        }

        public virtual void TrackRewardedVideoShow()
        {
            LogAppCenterEvent("RewardedVideoShow", new Dictionary<string, string>());
        }

        public virtual void TrackLoginIntent(LoginType type)
        {
            LogAppCenterEvent("LoginIntent", new Dictionary<string, string> { { "Type", type.ToString() } });
        }

        /// <summary>
        /// result is "Success" or "Fail &lt;error&gt;".
        /// </summary>
        public virtual void TrackLogin(LoginType type, string result, LoginModel response)
        {
            // response must not be null, because IsNew is read from it with no null check.
            LogAppCenterEvent("Login", new Dictionary<string, string> { { "Type", type.ToString() }, { "Result", result }, { "IsNew", response.IsNew.ToString() } });
        }

        public virtual void TrackRetention()
        {
            LogAppCenterEvent("Retention", new Dictionary<string, string>());
        }

        public virtual void TrackFbLoginError(Exception exception, string deviceKey)
        {
            // This goes to the error log, not the event stream, with the device key attached as
            // extra data.
            LogError(exception, new Dictionary<string, string> { { "DeviceKey", deviceKey } });
        }

        public virtual void TrackPurchaseIntent(string productId)
        {
            LogAppCenterEvent("PurchaseIntent", new Dictionary<string, string> { { "ProductId", productId } });
        }

        /// <summary>
        /// product is null when the purchase is not in the product list.
        /// </summary>
        public virtual void TrackPurchase(Billing.Purchase purchase, ProductBaseModel product, long transactionId)
        {
            // When product is null, the Price and Currency entries are still added but hold null
            // values.
            LogAppCenterEvent("Purchase", new Dictionary<string, string>
            {
                { "ProductId", purchase.ProductId },
                { "Price", product?.Price.ToString(CultureInfo.InvariantCulture) },
                { "Currency", product?.Currency },
                { "TransactionId", transactionId.ToString() }
            });
        }

        public virtual void TrackTransactionError(long transactionId, string productId, int playerId, int code)
        {
            LogAppCenterEvent("TransactionError", new Dictionary<string, string>
            {
                { "TransactionId", transactionId.ToString() },
                { "ProductId", productId },
                { "PlayerId", playerId.ToString() },
                { "Code", code.ToString() }
            });
        }

        public virtual void TrackOffer(string name, string showType)
        {
            // As in TrackAds, the caller's name becomes the event name, and only ShowType is
            // attached.
            LogAppCenterEvent(name, new Dictionary<string, string> { { "ShowType", showType } });
        }

        public virtual void TrackRateStars(string action, string count)
        {
            // count is passed through as given, for example "3" from RateStar's current star
            // count.
            LogAppCenterEvent("RateStars", new Dictionary<string, string> { { "Action", action }, { "Count", count } });
        }

        public virtual void TrackPuff()
        {
            LogAppCenterEvent("Puff", new Dictionary<string, string>());
        }

        public virtual void SendLevel(int level)
        {
            // Level-ups go only to Facebook and produce no AppCenter event.
            FbHelper.LogAchievedLevel(level);
        }

        public virtual void SendPlayed()
        {
            LogAppCenterEvent("Played", new Dictionary<string, string>());
        }
    }
}
