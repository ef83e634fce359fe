/*
 * Offer entries read from JSON, extending the product base with display paths, show settings and
 * an optional time-limited flag.
 */
using System;
using Velleza;

namespace Calrario.Model
{
    public class OfferListModel : ProductBaseModel
    {
        public string? Path;
        public string? LocalPrice { get; set; }
        public int Id;
        public string? Title;
        public long Interval;
        public long LastShow;
        public bool AutoShow;
        public string? GameId;
        public string? LobbyIconPath;
        public string? Action;
        public long Rem;
        /// <summary>
        /// Deserialize does not set these; the timer properties below work from these two local
        /// timer values.
        /// </summary>
        public long currentTimerEndsAt;
        public long currentTimerStartedAt;
        public long TimerSpent
        {
            get
            {
                return Platform.GetActualTimer() - currentTimerStartedAt;
            }
        }

        public long TimerDuration
        {
            get
            {
                return currentTimerEndsAt - currentTimerStartedAt;
            }
        }

        /// <summary>
        /// Time left, which equals currentTimerEndsAt minus the current timer and is not clamped,
        /// so it goes negative after the end. Example: start 1000, end 61000 and now 21000 give
        /// 60000 - 20000 = 40000.
        /// </summary>
        public long CalculatedTime
        {
            get
            {
                return TimerDuration - TimerSpent;
            }
        }

        public bool IsTimeOffer;

        public override void Deserialize(object json)
        {
            if (json == null)
                return;

            base.Deserialize(json);
            Path = json.ToString("carouselimagepath");
            Id = json.ToInt("orderid");
            Title = json.ToString("orderdesc");
            Interval = json.ToLong("interval");
            AutoShow = json.ToBool("autoshow");
            GameId = json.ToString("gameid");
            ExternalRefCode = json.ToString("externalref");
            LobbyIconPath = json.ToString("lobbyiconpath");
            Rem = json.ToLong("rem");
            // An offer counts as timed whenever the "rem" key exists, whatever its value.
            IsTimeOffer = json.ContainsKey("rem");
            Action = json.ToString("action");
            // Price and OriginalPrice start out equal.
            Price = OriginalPrice = json.ToFloat("price");
        }
    }
}
