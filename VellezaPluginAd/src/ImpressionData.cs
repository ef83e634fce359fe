/*
 * Plain data holder for one ad impression, filled by AdAPI from SDK impression data and passed to
 * OnImpression subscribers.
 */
namespace Velleza.Plugin.Ad
{
    public class ImpressionData
    {
        public string MediationNetwork { get; set; }
        public double Revenue { get; set; }
        public string Currency { get; set; }
        public string AdNetwork { get; set; }
        public string AdUnit { get; set; }
        public string AdType { get; set; }
        public string Country { get; set; }
        public string Placement { get; set; }
        public string ECpm { get; set; }
    }
}
