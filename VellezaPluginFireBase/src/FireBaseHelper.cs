/*
 * Records Firebase Analytics events and user data and times HTTP requests with Firebase
 * Performance on Android. Init stores the activity that the analytics calls use to get their
 * instance, so it should run before LogEvent or SetUserProperty. A start call and a stop call are
 * paired by URL through a shared static dictionary, and URLs containing "hotreload" are skipped at
 * both ends. Exceptions in event logging and HTTP timing are caught and dropped.
 */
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
        /// <summary>
        /// A second start for a URL before its stop overwrites the entry, so only the newer metric
        /// gets stopped.
        /// </summary>
        private static readonly Dictionary<string, HttpMetric> _metrics = new Dictionary<string, HttpMetric>();
        /// <summary>
        /// Set by Init and read by each analytics call below.
        /// </summary>
        private static Activity _currentActivity;
        #region Firebase
        public static void Init(Activity activity, string userId)
        {
            _currentActivity = activity;
            FirebaseAnalytics.GetInstance(_currentActivity).SetUserId(userId);
        }

        public static void LogEvent(string eventId, IDictionary<string, string> parameters = null)
        {
            try
            {
                var analytics = FirebaseAnalytics.GetInstance(_currentActivity);
                // With no parameters the event is logged without a bundle.
                if (parameters == null)
                    analytics.LogEvent(eventId, null);
                else
                {
                    Bundle parameterBundle = new Bundle();
                    // Each pair becomes a string entry, so {"level":"3"} is stored under key
                    // "level" as the string "3".
                    foreach (var parameter in parameters)
                        parameterBundle.PutString(parameter.Key, parameter.Value);
                    analytics.LogEvent(eventId, parameterBundle);
                }
            }
            catch (Exception ex) { }
        }

        public static void SetUserProperty(string name, string value)
        {
            // This call has no try block, so its exceptions reach the caller.
            FirebaseAnalytics.GetInstance(_currentActivity).SetUserProperty(name, value);
        }

        public static void LogStartHttpRequest(string url)
        {
            try
            {
                if (!url.Contains("hotreload"))
                {
                    // A metric is held per URL until its stop, so overlapping requests keep their
                    // own. Every request is recorded as POST, the method the game's API uses.
                    var metric = FirebasePerformance.Instance.NewHttpMetric(url, "POST");
                    _metrics[url] = metric;
                    metric.Start();
                }
            }
            catch (Exception ex) { }
        }

        public static void LogStopHttpRequest(string url, byte[] response, int responseCode)
        {
            try
            {
                // The URL's metric is taken out at its stop, so a stop without a matching start
                // does nothing.
                if (!url.Contains("hotreload") && _metrics.Remove(url, out var metric))
                {
                    // A null response is recorded as a zero-byte payload.
                    metric.SetResponsePayloadSize(response == null ? 0 : response.Length);
                    metric.SetHttpResponseCode(responseCode);
                    metric.Stop();
                }
            }
            catch (Exception ex) { }
        }
        #endregion
    }
}
