/*
 * Shows one bonus, chosen by BonusId, as it counts down to a claim. Init listens on the binding
 * tag "bonusinfo:" plus BonusId, and each dispatch calls Refresh with its claim info. Refresh
 * reloads the model, resets the countdown and fires the init, claim or claim-error events.
 * UpdateBehaviours runs each frame. It keeps the lobby flag, the refresh countdown and the
 * remaining time up to date by bonus type, and fires start, pause, tick and ready. ClaimCustom
 * sends a player event and sets _claiming, which freezes the per-frame countdown until the next
 * Refresh. When AutoAnimation is set, each event also queues a matching animation.
 */
using System;
using System.Collections.Generic;
using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario.Module
{
	public class BonusModule : Group2D, IBindingContext
	{
		public string BonusId;

		public Action<Sprite2D> OnTick;
		public Action<Sprite2D> OnReady;
		public Action<Sprite2D> OnClaim;
		public Action<Sprite2D> OnInit;
		public Action<Sprite2D> OnClaimError;
		public Action<Sprite2D> OnPause;
		public Action<Sprite2D> OnStart;
		public Action<Sprite2D> OnRefreshing;
		public Action<Sprite2D> OnRefreshed;

		public Binding BonusInfo = new Binding();
		public Binding RemainingRefresh = new Binding();
		public Binding Remaining = new Binding();
		public Binding IsLobby = new Binding();
		public Binding AdBonus = new Binding();
		public Binding AdBonusMultiplier = new Binding();
		public Binding ClaimedMoney = new Binding();
		public Binding ClaimInfo = new Binding();
		public Binding RefreshListener;

		private BonusModel _bonus;
		private BonusItemModel _bonusItem;
		private int _lastRemaining = -1;
		/// <summary>
		/// -1 means no state has been seen yet, so the first counted frame always fires OnStart or
		/// OnPause.
		/// </summary>
		private int _state = -1;
		private int _lastRefreshTime = -1;

		private long _playEndTime;
		private bool _claiming = false;
		private bool _ready = false;
		private bool _initCalled = false;
		private bool _isLobby = false;
		private bool _refreshing = false;

		public Func<bool> CheckPlaying;
		public override void Init()
		{
			if (Xml != null && Container != null)
				ListBinding = new ListBinding() { XmlPath = Xml, Container = Container };

			RefreshListener = new Binding(null, "bonusinfo:" + BonusId);
			RefreshListener.OnChange += delegate (Sprite2D sender, object value, object old) {
				Refresh(value as BonusClaimInfo);
				return true;
			};

			// If the model is already initialized, refresh now with the stored claim info instead
			// of waiting for a dispatch.
			if (BonusModel.Initialized)
				Refresh(BonusModel.GetBonusClaimInfo(BonusId));
		}

		void Refresh(BonusClaimInfo claim)
		{
			_lastRemaining = -1;
			_playEndTime = 0;
			// Captured before the flags are cleared. If a claim was pending and this refresh
			// brings no claim info, it counts as a claim error.
			var last_claiming = _claiming;

			// OnRefreshed fires only when this call ends a refresh started by the countdown in
			// UpdateBehaviours.
			if (_refreshing)
				OnRefreshed?.Invoke(this);
			_claiming = _ready = _refreshing = false;

			_bonusItem = null;

			_bonus = BonusId != null ? BonusModel.Get(BonusId) : null;

			if (_bonus == null)
				return;

			_bonusItem = _bonus.Current;
			BonusInfo.Value = _bonus;

			var adBonusMultiplier = _bonus.AdBonusMultiplier;
			if (adBonusMultiplier > 0)
			{
				long bonus = _bonusItem.Money;
				AdBonusMultiplier.Value = adBonusMultiplier;
				// The multiplier is a percentage: money 1000 with multiplier 50 gives 1000 +
				// 1000*50/100 = 1500. Long division truncates.
				AdBonus.Value = bonus + bonus * adBonusMultiplier / 100;
			}

			// OnInit fires only on the first refresh that finds a bonus model.
			if (!_initCalled) {
				_initCalled = true;
                OnInit?.Invoke(this);
                if (AutoAnimation)
                {
                    QueueAnimation = "Bonus:Init";
                }
			}

			if (claim != null)
			{
				ClaimedMoney.Value = claim.Money;
				ClaimInfo.Value = claim;
                OnClaim?.Invoke(this);
                if (AutoAnimation)
                {
                    QueueAnimation = "Bonus:Claim";
                }
            }
            else if (last_claiming)
			{
                OnClaimError?.Invoke(this);
                if (AutoAnimation)
                {
                    QueueAnimation = "Bonus:ClaimError";
                }
			}

			if (ListBinding != null)
			{
				// Setting an empty list before Items makes the value change even when Items is the
				// same list object as before.
				ListBinding.Value = new List<BonusItemModel>();
				ListBinding.Value = _bonus.Items;
			}
		}

		public string Xml;
		public Sprite2D Container;
		public ListBinding ListBinding;
		public bool AutoAnimation;

		public override void UpdateBehaviours(float time, bool isParentVisible)
		{
			base.UpdateBehaviours(time, isParentVisible);
			bool is_lobby = !GlobalModel.tableModel.isPlaying();
            // Written on the first frame, while the value is still null, and afterwards only when
            // the playing state flips.
            if ((IsLobby.Value == null) || (is_lobby != _isLobby))
                IsLobby.Value = _isLobby = is_lobby;

			// Counting stops while a refresh or claim is waiting for the server, or when there is
			// no bonus.
			if (_refreshing || _claiming || _bonus == null || !BonusModel.Initialized)
				return;

			int timeLeft = _bonus.RemainingRefresh;
			// Refresh seconds are tracked only when NextRefreshTime is positive. At 0 the model
			// updates itself and _refreshing blocks further frames until Refresh runs.
			if (_bonus.NextRefreshTime > 0 && _lastRefreshTime != timeLeft)
			{
				_lastRefreshTime = timeLeft;
				RemainingRefresh.Value = _lastRefreshTime;
				if (timeLeft == 0 && !_refreshing)
				{
					OnRefreshing?.Invoke(this);
					_bonus.UpdateSelf();
					_refreshing = true;
					return;
				}
			}

			if (_ready)
				return;

			var table = GlobalModel.tableModel;
			int total = 0;
			// Playing means seated (mySeat is not -1) and the table is playing.
			bool is_playing = table.mySeat != -1 && table.Playing;

			if (_bonus.Type == BonusType.PlayTime && !_bonus.IsWaiting)
			{
				if (is_playing)
				{
					// Seconds. The first playing frame fixes the end as now + Duration, and each
					// later frame writes the time left back into Duration. Example: Duration 300
					// at now 1000 gives end 1300, and at 1100 Duration becomes 200. Leaving the
					// table clears the end, so the next play resumes from 200.
					long now = Platform.RealTime / 1000;
					if (_playEndTime == 0)
					{
						_playEndTime = now + _bonus.Duration;
					}
					_bonus.Duration = Mathf.Max((int)(_playEndTime - now), 0);
				}
				else
				{
					_playEndTime = 0;
				}
				total = _bonus.Duration;
			}
			else if (_bonus.Type == BonusType.PlayCount && !_bonus.IsWaiting)
			{
				_playEndTime = 0;
				total = _bonus.Duration;
			}
			else
			{
				_playEndTime = 0;
				total = _bonus.Remaining;
			}

			// Waiting counts as pause (1), anything else as start (0). A change clears
			// _lastRemaining so a tick follows.
			int curState = _bonus.IsWaiting ? 1 : 0;
			if (curState != _state)
            {
                if (curState == 0)
				{
					OnStart?.Invoke(this);
					if (AutoAnimation)
					{
						QueueAnimation = "Bonus:Start";
					}
				}
				else
				{
					OnPause?.Invoke(this);
					if (AutoAnimation)
					{
						QueueAnimation = "Bonus:Pause";
					}
				}
				_state = curState;
                _lastRemaining = -1;
            }

			// The waiting period is over: clear it and republish the bonus, and counting resumes
			// on the next frame.
			if (total == 0 && _bonus.IsWaiting)
			{
				_bonus.ClearWaitingState();
				_lastRemaining = -1;
				_playEndTime = 0;
                BonusInfo.Value = _bonus;
				return;
			}

			// Ticks only when the value changes. Reaching 0 marks the bonus ready, which stops
			// counting until the next Refresh.
			if (_lastRemaining != total)
			{
				_lastRemaining = total;
				Remaining.Value = total;
				OnTick?.Invoke(this);
				if (total == 0)
				{
					_ready = true;
					ClaimedMoney.Value = _bonus.Current.Money;
					OnReady?.Invoke(this);
					if (AutoAnimation)
					{
						QueueAnimation = "Bonus:Ready";
					}
				}
			}
		}

		public void Claim(string zoneId = "")
		{
			ClaimCustom("BonusClaim", zoneId);
		}

		public void ClaimCustom(string eventName, string zoneId = "")
		{
			// Further claims are ignored until Refresh clears _claiming. ClaimedMoney stays null
			// until the claim info arrives, and a null event name is sent as empty.
			if (!_claiming)
			{
				ClaimedMoney.Value = null;
                _claiming = true;
				GameNetwork.sendPlayerEvent(eventName ?? "", BonusId, zoneId);
			}
		}
	}
}
