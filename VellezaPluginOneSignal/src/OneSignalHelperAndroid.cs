/*
 * Wraps the OneSignal SDK so callers receive push identity and opened-notification data through
 * two static callbacks. Init registers the ids handler, then starts the SDK with notifications
 * shown while the app is in focus. Each SDK event is forwarded to whichever delegate is set at
 * that moment, and it is dropped if none is set.
 */
using System;
using System.Collections.Generic;
using Com.OneSignal;
using Com.OneSignal.Abstractions;

namespace Velleza.Plugin.OneSignal
{
    public class OneSignalUser
    {
        public string UserID;
        public string PushToken;
    }

    public static class OneSignalHelper
    {
        /// <summary>
        /// Read at event time, so handlers assigned after Init still receive later events.
        /// </summary>
        public static Action<OneSignalUser> OnIdsAvailable;
        public static Action<Dictionary<string, object>> OnNotificationOpened;

        public static void Init(string appId)
        {
            Com.OneSignal.OneSignal.Current.IdsAvailable(HandleIdsAvailable);
            Com.OneSignal.OneSignal.Current.StartInit(appId)
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .HandleNotificationOpened(HandleNotificationOpened)
                .EndInit();
        }

        static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            var payload = result.notification.payload;
            // Only the payload's additional data reaches subscribers, not the title or body.
            OnNotificationOpened?.Invoke(payload.additionalData);
        }

        static void HandleIdsAvailable(string playerID, string pushToken)
        {
            // The player id is exposed as UserID.
            OnIdsAvailable?.Invoke(new OneSignalUser
            {
                UserID = playerID,
                PushToken = pushToken
            });
        }
    }
}
