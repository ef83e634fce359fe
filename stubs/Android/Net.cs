// Stand-in for Android.Net (Uri) and Android.Net.Wifi.
namespace Android.Net
{
    /// <summary>A URI string with its host and query, as Android parses them.</summary>
    public class Uri
    {
        readonly string text;
        readonly System.Uri parsed;

        Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, System.UriKind.Absolute, out parsed);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Host => string.IsNullOrEmpty(parsed?.Host) ? null : parsed.Host;
        public string Query => string.IsNullOrEmpty(parsed?.Query) ? null : System.Uri.UnescapeDataString(parsed.Query.Substring(1));

        public override string ToString() => text;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();
    }

    public class WifiInfo
    {
        /// <summary>What Android 6 and later give every app.</summary>
        public string MacAddress => "02:00:00:00:00:00";
    }
}
