/*
 * Decides when to ask a player to rate the app, and keeps a per-player RateModel in Storage under
 * the key prefix plus the player id. Setup must run before Check or RateUs, because both use
 * _rateModel. Setup loads the model, opens a one-day first-day window for new players, and takes
 * RatedBefore from the server. IncrementPlayScore and Check persist their changes on the same key.
 * All dates are milliseconds measured by Now.
 */
using System;
using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario
{
    public class Rate
    {
        private static Rate _singleton;

        /// <summary>
        /// Created lazily on first access.
        /// </summary>
        public static Rate Singleton => _singleton ?? (_singleton = new Rate());

        private const double ONEDAY = 86400000; // Bir gün -> milisaniye

        private RateModel _rateModel;
        private long _playerId;

        private int _minPlayScore;
        private int _firstDayMinPlayScore;
        private int _remindLaterDays;

        private const string _rateV2StorageKey = "__rateV2Status__";

        private static long Now()
        {
            // Stored dates are in this same millisecond scale, so they compare only with values
            // from Now.
            return (long) (DateTime.UtcNow.Subtract(new DateTime(2019, 1, 1))).TotalMilliseconds;
        }

        public async void Setup(int firstDayPlayScore, int afterFirstDayPlayScore, int remindLaterDays, long playerId,
            bool isNewPlayer)
        {
            _firstDayMinPlayScore = firstDayPlayScore;
            _minPlayScore = afterFirstDayPlayScore;
            _remindLaterDays = remindLaterDays;

            _playerId = playerId;
            _rateModel = GetRateModel(_playerId);
            if (isNewPlayer)
            {
                _rateModel.IsFirstDay = true;
                // The window ends 86,400,000 ms after setup; Check clears IsFirstDay once that
                // time has passed.
                _rateModel.FirstDayDate = Now() + ONEDAY; // Eğer new player ise firstday date'i itibaren 1 günü
                // firstday olarak kabul ediyoruz.
            }

            // Setup is async void, so the caller continues before the server answer arrives; until
            // then Check sees the stored RatedBefore.
            var data = await Api.Ask2Rate(_playerId);
            _rateModel.RatedBefore = data.RatedBefore;
            SaveRateModel(_rateModel, _playerId);
        }

        public bool Check()
        {
            if (_rateModel.RatedBefore)
            {
                return false;
            }

            var now = Now();

            // A declined prompt has pushed NextRateDate forward, so no prompt is shown until that
            // time.
            if (_rateModel.NextRateDate > now)
            {
                return false;
            }

            var playScore = _rateModel.PlayScore;

            if (_rateModel.IsFirstDay)
            {
                // When the window has passed, the flag is cleared and saved, but this call still
                // applies the first-day threshold; later calls use _minPlayScore.
                if (_rateModel.FirstDayDate < now) // 1 günden fazla geçtiyse (bunu yazdığımız sene 2020)
                {
                    _rateModel.IsFirstDay = false;
                    SaveRateModel(_rateModel, _playerId);
                }

                return playScore >= _firstDayMinPlayScore;
            }

            return playScore >= _minPlayScore;
        }

        public void RateUs(bool decision, string appId, bool isSentEmail = false)
        {
            if (decision)
            {
                // Subscribed before the store opens, so Api.Rate is sent when the player returns,
                // and OnResume then unsubscribes itself.
                GameActivity.ResumeEvent += OnResume;
                Device.OpenRateUrl(appId);
            }
            else
            {
                
                // For example, with remindLaterDays 3 the next prompt comes 259,200,000 ms later;
                // after an email it comes 30 days later.
                _rateModel.NextRateDate = Now() + ONEDAY * (isSentEmail ? 30 : _remindLaterDays);
            }

            _rateModel.RatedBefore = decision;
            SaveRateModel(_rateModel, _playerId);
        }

        private RateModel GetRateModel(long playerId)
        {
            var data = Storage.Load<Dynamic>(_rateV2StorageKey + playerId.ToString());
            if (data == null)
            {
                // A missing record is created with zero values, saved at once and also assigned to
                // _rateModel.
                _rateModel = new RateModel(0, false, 0, false, 0);
                SaveRateModel(_rateModel, playerId);
                return _rateModel;
            }

            var playScore = data.ToInt("PlayScore");
            var ratedBefore = data.ToBool("RatedBefore");
            var nextRateDate = data.ToDouble("NextRateDate");
            var isFirstDay = data.ToBool("IsFirstDay");
            var firstDayDate = data.ToDouble("FirstDayDate");

            return new RateModel(playScore, ratedBefore, nextRateDate, isFirstDay, firstDayDate);
        }

        public void IncrementPlayScore(int amount)
        {
            // Reloads from storage, so the amount is added to the persisted score and replaces the
            // in-memory model.
            _rateModel = GetRateModel(_playerId);

            _rateModel.PlayScore += amount;
            SaveRateModel(_rateModel, _playerId);
        }

        private void SaveRateModel(RateModel model, long playerId)
        {
            Storage.Save(_rateV2StorageKey + playerId.ToString(), new Dynamic
            {
                ["PlayScore"] = model.PlayScore,
                ["RatedBefore"] = model.RatedBefore,
                ["NextRateDate"] = model.NextRateDate,
                ["IsFirstDay"] = model.IsFirstDay,
                ["FirstDayDate"] = model.FirstDayDate,
            });
        }

        private static void OnResume()
        {
            Api.Rate();
            GameActivity.ResumeEvent -= OnResume;
        }
    }
}
