// Stand-in for the OneSignal Xamarin SDK v3 (Com.OneSignal.*): ids are made up, notifications are delivered by a call.
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;
using Stubs.Sdk;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        Action<OSNotificationOpenedResult> opened;

        /// <summary>Hands a made-up player id and push token to the callback.</summary>
        public void IdsAvailable(Action<string, string> idsAvailable)
        {
            var playerId = Guid.NewGuid().ToString();
            var pushToken = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
            UiThread.Post(() => idsAvailable(playerId, pushToken));
        }

        public Builder StartInit(string appId) => new Builder(this);

        /// <summary>Delivers a notification the user opened, with its additional data, to the opened-handler.</summary>
        public void OpenNotification(Dictionary<string, object> additionalData) =>
            opened?.Invoke(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } } });

        public class Builder
        {
            readonly OneSignal oneSignal;
            Action<OSNotificationOpenedResult> opened;

            internal Builder(OneSignal oneSignal) { this.oneSignal = oneSignal; }

            public Builder InFocusDisplaying(OSInFocusDisplayOption display) => this;
            public Builder HandleNotificationOpened(Action<OSNotificationOpenedResult> handler) { opened = handler; return this; }
            public void EndInit() => oneSignal.opened = opened;
        }
    }
}

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption
    {
        Notification,
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationPayload
    {
        public Dictionary<string, object> additionalData;
    }
}
