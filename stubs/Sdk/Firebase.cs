// Stand-in for the Firebase Analytics and Performance bindings (Firebase.*): calls are accepted and go nowhere.
using Android.Content;
using Android.OS;
using Firebase.Perf.Metrics;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void SetUserId(string id) { }
        /// <summary>
        /// Events are discarded here with no checks on name or parameters, whereas the real SDK
        /// logs them for upload.
        /// </summary>
        public void LogEvent(string name, Bundle parameters) { }
        public void SetUserProperty(string name, string value) { }
    }
}

namespace Firebase.Perf
{
    public class FirebasePerformance
    {
        public static FirebasePerformance Instance { get; } = new FirebasePerformance();

        public HttpMetric NewHttpMetric(string url, string httpMethod) => new HttpMetric();
    }
}

namespace Firebase.Perf.Metrics
{
    public class HttpMetric
    {
        public void Start() { }
        public void SetResponsePayloadSize(long bytes) { }
        public void SetHttpResponseCode(int responseCode) { }
        public void Stop() { }
    }
}
