namespace Velleza
{
    /// <summary>
    /// Web pages, opened in the device's browser like any address Device.OpenUrl opens.
    /// </summary>
    public static class WebView
    {
        public static void Navigate(string url)
        {
            Device.OpenUrl(url);
        }
    }
}
