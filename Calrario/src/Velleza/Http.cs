using System;
using System.Net.Http;

namespace Velleza
{
    /// <summary>
    /// Downloads over HTTP. A scheme-relative address ("//host/path") is fetched with http:.
    /// </summary>
    public static class Http
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Fetches url as bytes (T is byte[]) and hands them to onResponse on the caller's
        /// SynchronizationContext; a failed request hands over null.
        /// </summary>
        public static async void load<T>(string url, Action<T> onResponse)
        {
            byte[] bytes = null;
            try
            {
                bytes = await client.GetByteArrayAsync(url.StartsWith("//") ? "http:" + url : url);
            }
            catch (Exception)
            {
            }
            onResponse((T)(object)bytes);
        }
    }
}
