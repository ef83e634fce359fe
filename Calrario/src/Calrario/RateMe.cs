/*
 * Decides when to prompt a player to rate the app, keeping per-player progress in Storage. Setup
 * loads or creates the saved model and runs Check once, which asks the server whether the player
 * has rated, counts a success otherwise, and sets Ready once enough successes have accumulated and
 * the next allowed date has passed. Rate then records the answer: accepting opens the rate URL and
 * calls Api.Rate on the next resume, declining pushes the date back and restarts the count.
 */
using System;
using Calrario.Net;
using Calrario.Model;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Velleza;
using Android.Provider;

namespace Calrario {
    [Obsolete ("Not used any more, Use Rate instead")]
	public class RateMe {
		private const string _rateStorageKey = "__rateStatus__";

		/// <summary>
		/// Milliseconds per day: 86,400,000.
		/// </summary>
		private static           double   _oneDay = 1000.0 * 3600.0 * 24.0;

		private static   RateMe _singleton;

		public  static   RateMe Singleton {
			get {
				if (_singleton == null) {
					_singleton = new RateMe ();
				}
				return _singleton;
			}
		}

		private long          _playerId;
		private int      _minSuccess;
		private int       _minDays;
		private long     _successFrequency;
		private int      _laterDays;
		private RateMeModel  _rateModel;
		private long _lastSuccessTime;

		public  bool Ready { get; private set; }

		/// <summary>
		/// Milliseconds since a fixed UTC epoch, the unit that NextDate and _lastSuccessTime use.
		/// </summary>
		private static long Now() {
			return (long)(DateTime.UtcNow - new DateTime (2019, 1, 1)).TotalMilliseconds;
		}

		public void Setup (int minSuccess, int minDays, int successFrequency, int laterDays, long playerId) {
			_minSuccess = minSuccess;
			_minDays    = minDays;
			// Given in seconds and kept in milliseconds so it can be compared with Now().
			_successFrequency = successFrequency * 1000;
			_laterDays  = laterDays;
			_playerId   = playerId;

			_rateModel  = GetRateModel (_playerId);
			if (_rateModel == null) {
				// A new player's first prompt waits minDays; for example minDays 3 sets NextDate
				// 259,200,000 ms ahead.
				_rateModel = new RateMeModel (false, 0, Now() + _minDays * _oneDay);
			}
				
			Check ();
		}

		private async void Check() {
			if (_rateModel.Completed) {
				return;
			}

			// _lastSuccessTime starts at 0 and is not saved, so this spacing applies only within
			// one run.
			if (Now () - _lastSuccessTime < _successFrequency) {
				return;
			}

			Ask2RateModel rateData = await Api.Ask2Rate (_playerId);

			_rateModel.Completed = rateData.RatedBefore;
			if (_rateModel.Completed) {
				Flush ();
				return;
			}

			_rateModel.Success += 1;
			_lastSuccessTime = Now ();
			Flush ();

			if (_rateModel.Success >= _minSuccess && Now() >= _rateModel.NextDate) {
				Ready = true;
			}
		}

		public void Rate(bool decision, string appId) {
			if (decision) {
				GameActivity.ResumeEvent += OnResume;
				Device.OpenRateUrl (appId);
				_rateModel.Completed = true;
			} else {
				_rateModel.NextDate = Now() + _oneDay * _laterDays;
				_rateModel.Success = 0;
			}

			Ready = false;
			Flush ();
		}

		private void Flush() {
			SaveRateModel (_rateModel, _playerId);
		}
			
		public static RateMeModel GetRateModel(long playerId) {
			Dynamic value = Storage.Load<Dynamic>(_rateStorageKey + playerId, null);
			if (value != null) {
                return new RateMeModel(value.ToBool("Completed"), value.ToInt("Success"), value.ToLong("NextDate"));
			}
			return null;
		}

		public static void SaveRateModel(RateMeModel model, long playerId) {
            Storage.Save(_rateStorageKey + playerId, new Dynamic {
                ["Completed"] = model.Completed,
                ["Success"] = model.Success,
                ["NextDate"] = model.NextDate
            });
		}

		private static void OnResume() {
			Api.Rate ();
            GameActivity.ResumeEvent -= OnResume;
		}
	}
}
