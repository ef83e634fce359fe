/*
 * Collects pending push-notification keys and deep-link page-post ids in static lists, and raises
 * OnReady when either kind arrives. Setup subscribes to later deep-link events and also handles
 * the intent that launched the activity. Consume reports each pending item through Api and then
 * empties both lists, so an item is reported once per arrival.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Calrario.Net;
using Velleza;

namespace Calrario
{
    public class PromotionManager
    {
        public static Action OnReady;
        private const string _deepLinkQuery = "pagePost";
        private const string _deepLinkHost = "gamestudio.example";
        private static List<string> _notifyData = new List<string>();
        private static List<string> _pagePostData = new List<string>();

        public static void HandleNotificationOpened(Dictionary<string, object> additionalData)
        {
            if (additionalData != null)
            {
                foreach (var item in additionalData)
                {
                    // Keys are deduplicated, so repeated openings of the same notification are
                    // reported once.
                    if (!_notifyData.Contains(item.Key))
                    {
                        _notifyData.Add(item.Key);
                    }
                }

                // OnReady fires for any non-null data, even when no new key was added.
                OnReady?.Invoke();
            }
        }

        public static void Setup()
        {
            GameActivity.DeepLinkEvent += HandleDeepLink;
            var deepLink = GameActivity.I.GetIntent();
            // The launch intent is checked first because HandleDeepLink reads Data.Host and
            // Data.Query without null checks.
            if (deepLink.Data != null && deepLink.Data.Host != null && deepLink.Data.Query != null)
            {
                HandleDeepLink(deepLink);
            }
        }

        internal static void HandleDeepLink(Intent intent)
        {
            // The duplicate check compares the query with "pagePost=" stripped, as it is stored.
            if (intent.Data.Host.EndsWith(_deepLinkHost, StringComparison.OrdinalIgnoreCase) // Bu deepLinks'in doğru açılması içindir.
                && !_pagePostData.Contains(intent.Data.Query.Replace("pagePost=", "")
            ))
            {
                // For example, the query "pagePost=123" yields the id "123"; an empty id is
                // ignored.
                string pagePostId = intent.Data.Query.Replace("pagePost=", "");
                if (string.IsNullOrEmpty(pagePostId))
                {
                return;
                }
                _pagePostData.Add(pagePostId);
                OnReady?.Invoke();
            }
        }
        public static void Consume()
        {
            foreach (var uniqueId in _notifyData)
            {
                Api.NotifyClick(Model.GlobalModel.myId, uniqueId);
            }
            // The lists are replaced only after each item has been sent.
            _notifyData = new List<string>();
            
            foreach (var pagePostId in _pagePostData)
            {
                Api.PagePostClick(Model.GlobalModel.myId, pagePostId);
            }
            _pagePostData = new List<string>();
        }
    }
}
