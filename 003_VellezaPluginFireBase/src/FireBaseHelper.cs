using Android.App;
using Android.OS;
using Firebase.Analytics;
using Firebase.Perf;
using Firebase.Perf.Metrics;
using System;
using System.Collections.Generic;

namespace Velleza.Plugin.FireBase
{
    public static class FireBaseHelper
    {
        private static HttpMetric _metric;
        private static Activity _currentActivity;
        #region Firebase
        /// <summary>
        /// Must run before the other methods, which take the stored activity as context.
        /// </summary>
        public static void Init(Activity activity, string userId)
        {
            _currentActivity = activity;
            var firebaseAnalyticsMain = FirebaseAnalytics.GetInstance(_currentActivity);
            firebaseAnalyticsMain.SetUserId(userId);
        }

        public static void LogEvent(string eventId, IDictionary<string, string> parameters = null)
        {
            try
            {
                var firebaseAnalyticsMain = FirebaseAnalytics.GetInstance(_currentActivity);
                if (parameters == null)
                    firebaseAnalyticsMain.LogEvent(eventId, null);
                else
                {
                    Bundle parameterBundle = new Bundle();
                    foreach (var parameter in parameters)
                        parameterBundle.PutString(parameter.Key, parameter.Value);
                    firebaseAnalyticsMain.LogEvent(eventId, parameterBundle);
                }
            }
            catch (Exception ex) { }
        }

        public static void SetUserProperty(string name, string value)
        {
            // Unlike LogEvent, this is not wrapped, so any exception reaches the caller.
            var firebaseAnalyticsMain = FirebaseAnalytics.GetInstance(_currentActivity);
            firebaseAnalyticsMain.SetUserProperty(name, value);
        }

        public static void LogStartHttpRequest(string url)
        {
            try
            {
                if (!url.Contains("hotreload"))
                {
                    // Only one metric is held at a time: starting a second request before the
                    // first stops replaces it, and the earlier metric is never stopped. Every
                    // request is recorded as POST whatever its real method.
                    _metric = FirebasePerformance.Instance.NewHttpMetric(url, "POST");
                    _metric.Start();
                }
            }
            catch (Exception ex) { }
        }

        public static void LogStopHttpRequest(string url, byte[] response, int responseCode)
        {
            try
            {
                // _metric is not cleared after Stop, so a later stop call without a matching start
                // stops the same metric again; the exception that may raise is swallowed below.
                if (!url.Contains("hotreload") && _metric != null)
                {
                    // A null response is recorded as a zero-byte payload.
                    _metric.SetResponsePayloadSize(response == null ? 0 : response.Length);
                    _metric.SetHttpResponseCode(responseCode);
                    _metric.Stop();
                }
            }
            catch (Exception ex) { }
        }
        #endregion
    }
}
