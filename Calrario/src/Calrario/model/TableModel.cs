/*
 * Mirrors one game table from server Dynamic payloads: raw holds the table object, and most
 * properties read seats, params, game, state or operator from it, with fallbacks when raw is null.
 * refresh loads a whole table, while updateGame, sitdown, standup, addGuest and removeGuest patch
 * parts of it and bump Version. The turn timer is kept as start and end stamps from
 * Platform.GetActualTimer and is reset whenever a payload carries "rem". Subclasses hook in
 * through refreshBoard, refresh, updateGame and CopySeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrario;
using Velleza;

namespace Calrario.Model
{
	public class TableModel
	{
		public int Version = 0; // This version will increment in every change. Providers can observe actor changes by keeping previous version
		/// <summary>
		/// Counts only full refreshes, while Version also counts partial updates.
		/// </summary>
		public int RefreshCount { get; internal set; }

		public Dynamic raw;
		public int currentTurn;
		public long currentTimerStartedAt;
		public long currentTimerEndsAt;

		/// <summary>
		/// Elapsed fraction of the turn. Example: start 10000, end 40000, now 25000 gives
		/// 15000/30000 = 0.5. It is not clamped and exceeds 1 after the end. It returns 0 when the
		/// duration is not positive, as after a refresh without "rem" sets the end to 0.
		/// </summary>
		public float TimerRatio
		{
			get
			{
				double d = TimerDuration;
				return (float) (d > 0 ? (Platform.GetActualTimer() - currentTimerStartedAt) / d : 0);
			}
		}
		public int TimerSpent
		{
			get
			{
				return (int) (Platform.GetActualTimer() - this.currentTimerStartedAt);
			}
		}
		public int TimerDuration
		{
			get
			{
				return (int) (this.currentTimerEndsAt - this.currentTimerStartedAt);
			}
		}
		/// <summary>
		/// Becomes negative once the end stamp has passed.
		/// </summary>
		public int TimerRemaining
		{
			get
			{
				return TimerDuration - TimerSpent;
			}
		}
		public long entryMoney;

		public const int STATE_WAITING_PLAYERS = 0;
		public const int STATE_WAITING_OPERATOR_START = 1;
		public const int STATE_WAITING_TIMER_START = 2;
		public const int STATE_PLAYING = 3;

		/// <summary>
		/// A first load or a different table id snapshots the player's money into entryMoney and
		/// sets FirstTime. FirstTime stays true only while refreshBoard and the controller's
		/// refreshTable run. mySeat is rebuilt by scanning seats for the player's own id, so guests
		/// stay at -1. A missing "turn" becomes -1.
		/// </summary>
		public virtual void refresh(Dynamic table, Dynamic board)
		{
			RefreshCount++;
			Version++;
			if (this.raw == null || this.raw.ToInt("id") != table.ToInt("id"))
			{
				this.entryMoney = GlobalModel.myMoney;
				this.FirstTime = true;
			}
			this.raw = table;
			mySeat = -1;

			if (table.ContainsKey("turn"))
				this.currentTurn = table.ToInt("turn");
			else
				this.currentTurn = -1;

			if (table.ContainsKey("rem"))
			{
				this.currentTimerStartedAt = Platform.GetActualTimer();
				this.currentTimerEndsAt = this.currentTimerStartedAt + table.ToInt("rem");
			}
			else
				this.currentTimerEndsAt = 0;

			for (int i = 0; i < seats.Count; ++i)
			{
				if (!isSeatEmpty(i) && seats[i].ToInt("id") == GlobalModel.myId)
				{
					mySeat = i;
					break;
				}
			}

			refreshBoard(board);
			CalrarioController.instance.refreshTable();
			this.FirstTime = false;
		}

		/// <summary>
		/// Empty hook where subclasses parse the board. It runs before the controller is told about
		/// the refresh.
		/// </summary>
		public virtual void refreshBoard(Dynamic val) {}

		/// <summary>
		/// Partial update: a missing "turn" keeps the old turn, and a missing "rem" keeps the
		/// running timer.
		/// </summary>
		public virtual void updateGame(Dynamic val)
		{
			Version++;

			if (val.ContainsKey("turn"))
				this.currentTurn = val.ToInt("turn");

			if (val.ContainsKey("rem"))
			{
				this.currentTimerStartedAt = Platform.GetActualTimer();
				this.currentTimerEndsAt = this.currentTimerStartedAt + val.ToInt("rem");
			}
		}

		protected int _mySeat;

		public int mySeat
		{
			get
			{
				return _mySeat;
			}
			set
			{
				this._mySeat = value;
			}
		}

		public Dynamic Game
		{
			get
			{
				if (raw == null)
					return null;
				return raw.ToDynamic("game");
			}
		}

		/// <summary>
		/// Casts the stored value directly. The default applies only when there is no game object,
		/// not when the key is missing.
		/// </summary>
		public T gameProperty<T>(string name, T defaultValue = default(T))
		{
			Dynamic game = Game;
			if (game == null)
				return defaultValue;
			return (T) game[name];
		}

		public int intGameProperty(string name, int defaultValue = 0)
		{
			Dynamic game = Game;
			if (game == null)
				return defaultValue;
			return game.ToInt(name);
		}

		public long longGameProperty(string name, long defaultValue = 0)
		{
			Dynamic game = Game;
			if (game == null)
				return defaultValue;
			return game.ToLong(name);
		}

		public bool boolGameProperty(string name, bool defaultValue = false)
		{
			Dynamic game = Game;
			if (game == null)
				return defaultValue;
			return game.ToBool(name);
		}

		/// <summary>
		/// Writes into raw's game object so later reads see the value. It does nothing when there
		/// is no game.
		/// </summary>
		public void SetGameProperty(string name, object value)
		{
			var game = Game;
			if (game != null)
				Game[name] = value;
		}

		public Dynamic TableParameters
		{
			get
			{
				if (raw == null)
					return null;
				return raw.ToDynamic("params");
			}
		}

		/// <summary>
		/// The parameter readers fall back only when raw is null.
		/// </summary>
		public bool BoolTableParameter(string name)
		{
			if (raw == null)
				return false;
			return raw.ToDynamic("params")[name].ToBool();
		}

		public long LongTableParameter(string name)
		{
			if (raw == null)
				return 0;
			return raw.ToDynamic("params")[name].ToLong();
		}

		public int IntTableParameter(string name)
		{
			if (raw == null)
				return 0;
			return raw.ToDynamic("params")[name].ToInt();
		}

		public string StringTableParameter(string name)
		{
			if (raw == null)
				return null;
			return raw.ToDynamic("params")[name].ToString();
		}

		/// <summary>
		/// The getter falls back to 0, while the setter writes straight into raw's params.
		/// </summary>
		public long Bet
		{
			get
			{
				if (TableParameters == null)
					return 0;
				return TableParameters.ToLong("bet");
			}
			set
			{
				raw.ToDynamic("params")["bet"] = value;
			}
		}
		public int playerCount
		{
			get
			{
				int count = 0;
				if (seats == null)
					return 0;
				for(int i = 0; i < seats.Count; ++i)
				{
					if (!isSeatEmpty(i))
						count++;
				}
				return count;
			}
		}

		/// <summary>
		/// -1 (no seat) counts as occupied. A null seat, or one whose id is 0 such as the empty
		/// Dynamic written by standup, counts as empty.
		/// </summary>
		public bool isSeatEmpty(int pos)
		{
			if (pos == -1)
				return false;
			return seats[pos] == null || seats[pos].ToInt("id") == 0;
		}

		/// <summary>
		/// Seats live inside raw, so changing this list changes the table payload itself.
		/// </summary>
		public List<object> seats
		{
			get
			{
				return raw != null ? raw["seats"] as List<object> : null;
			}
			set
			{
				raw["seats"] = value;
			}
		}

		/// <summary>
		/// Requires a seat, the turn on that seat, and STATE_PLAYING.
		/// </summary>
		public bool isMyTurn
		{
			get
			{
				return mySeat != -1 && currentTurn == mySeat && isPlaying();
			}
		}
		public bool amIGuest
		{
			get
			{
				return mySeat == -1;
			}
		}
		public int operatorPos
		{
			get
			{
				if (raw == null)
					return -1;
				return raw.ToInt("op");
			}
		}
		/// <summary>
		/// Returns 0 when "op" is -1 or points at an empty seat.
		/// </summary>
		public int operatorId
		{
			get
			{
				int pos = operatorPos;
				if (pos == -1 || isSeatEmpty(pos))
					return 0;
				return seats[pos].ToInt("id");
			}
		}
		public bool amIOperator
		{
			get
			{
				return GlobalModel.myId == operatorId;
			}
		}

		/// <summary>
		/// Clears the seat with an empty Dynamic and moves the player to guests without the
		/// guest-entered notification. It resets mySeat if the seat was the player's own, then
		/// applies the optional state, rem, op, bonus and jackpot fields before telling the
		/// controller with the "reason".
		/// </summary>
		public void standup(int seat, Dynamic message)
		{
			this.Version++;

			bool isMySeat = seat == mySeat;
			if (isMySeat)
				mySeat = -1;

			Dynamic player = seats[seat] as Dynamic;
			int playerId = seats[seat] != null ? seats[seat].ToInt("id") : 0;
			seats[seat] = new Dynamic();
			this.addGuest(player, message, false);

			if (message.ContainsKey("state"))
				this.raw["state"] = message.ToInt("state");

			if (message.ContainsKey("rem"))
			{
				this.currentTimerStartedAt = Platform.GetActualTimer();
				this.currentTimerEndsAt = this.currentTimerStartedAt + message.ToInt("rem");
			}

			if (message.ContainsKey("op"))
				this.raw["op"] = message.ToInt("op");

			if (message.ContainsKey("bonus"))
				this.Game["bonus"] = message.ToLong("bonus");

			if (message.ContainsKey("jackpot"))
				this.Game["jackpot"] = message.ToLong("jackpot");

			CalrarioController.instance.standup(seat, playerId, message.ToString("reason"), player);
		}
		/// <summary>
		/// The seat payload's "pos" is the index it is stored at, and mySeat is set when its id is
		/// the player's own.
		/// </summary>
		public void sitdown(Dynamic seat, Dynamic message)
		{
			this.Version++;

			this.seats[seat.ToInt("pos")] = seat;

			if (seat.ToInt("id") == GlobalModel.myId)
				this.mySeat = seat.ToInt("pos");

			if (message.ContainsKey("state"))
				this.raw["state"] = message.ToInt("state");

			if (message.ContainsKey("rem"))
			{
				this.currentTimerStartedAt = Platform.GetActualTimer();
				this.currentTimerEndsAt = this.currentTimerStartedAt + message.ToInt("rem");
			}

			if (message.ContainsKey("op"))
				this.raw["op"] = message.ToInt("op");

			CalrarioController.instance.sitDown(seat.ToInt("pos"), seat.ToInt("id"), seat);
		}
		/// <summary>
		/// Ignored when there is no table, no guest, or a guest without "name". Passing false for
		/// promt suppresses the controller notification, as standup does.
		/// </summary>
		public void addGuest(Dynamic guest, Dynamic message, bool promt = true)
		{
			if (raw == null || guest == null || !guest.ContainsKey("name"))
				return;

			this.Version++;

			if (!raw.ContainsKey("guests"))
				raw["guests"] = new List<object>();

			var guests = raw.ToList<object>("guests");
			
			if (guests.IndexOf(guest) == -1)
			{
				guests.Add(guest);
				if (promt)
					CalrarioController.instance.guestEntered(guest.ToInt("id"), guest);
			}
		}
		/// <summary>
		/// Removes the first guest with the id. The controller is notified only if a guest was
		/// actually removed.
		/// </summary>
		public void removeGuest(int guestId, Dynamic message)
		{
			if (raw == null)
				return;

			this.Version++;

			if (!raw.ContainsKey("guests"))
				raw["guests"] = new List<object>();

			var guests = raw["guests"] as List<object>;
			Dynamic toRemove = null;
			for (int i = 0; i < guests.Count; ++i)
			{
				var guest = guests[i];
				if (guest.ToInt("id") == guestId)
				{
					toRemove = guest as Dynamic;
					break;
				}
			}
			if (guests.Remove(toRemove))
				CalrarioController.instance.guestLeft(guestId, toRemove);
		}
		public int id
		{
			get
			{
				if (raw == null)
					return 0;
				return raw.ToInt("id");
			}
		}
		public string tableName
		{
			get
			{
				if (raw == null)
					return null;
				return raw.ToString("name");
			}
		}

		public static bool isSeatValid(int seat, int maxPlayers)
		{
			return true;
		}

		public int State
		{
			get
			{
				return getState();
			}
			set
			{
				setState(value);
			}
		}

		public bool Playing
		{
			get
			{
				return isPlaying();
			}
		}

		public int getState()
		{
			if (raw == null)
				return -1;
			return raw.ToInt("state");
		}

		public void setState(int state)
		{
			raw["state"] = state;
		}

		/// <summary>
		/// Whole timer units left, with integer division. Example: end 40000, now 38500 gives (1500
		/// + 1000) / 1000 = 2.
		/// </summary>
		public long Rem
		{
			get
			{
				return (this.currentTimerEndsAt - Platform.GetActualTimer() + 1000) / 1000;
			}
		}

		public float getTimerEnd()
		{
			return this.currentTimerEndsAt;
		}

		public bool FirstTime;

		public bool isPlaying()
		{
			return getState() == STATE_PLAYING;
		}

		/// <summary>
		/// Merges the player's fields into the seat with the same id. Version is bumped only on a
		/// match.
		/// </summary>
		public void refreshPlayer(Dynamic player, string reason)
		{
			if (!player.ContainsKey("id"))
				return;

			if (seats != null)
			{
				int playerId = player.ToInt("id");
				for (int i = 0; i < seats.Count; ++i)
				{
					var seat = seats[i];
					if (seat != null && seat.ToInt("id") == playerId)
					{
						(seat as Dynamic).AddAll(player);
						this.Version++;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first seat index holding the id, or -1.
		/// </summary>
		public int getSeatNoByPlayerId(long playerId)
		{
			for (int i = 0; i < seats.Count; ++i)
			{
				if (seats[i].ToInt("id") == playerId)
					return i;
			}
			return -1;
		}

		public void refreshChat(Dynamic message)
		{
			CalrarioController.instance.refreshChat(message);
		}

		/// <summary>
		/// Builds new seat Dynamics holding only name, id and avatar, so changes to the copies do
		/// not touch raw's seats.
		/// </summary>
		protected virtual List<object> CopySeats(List<object> seats)
		{
			List<object> copiedSeats = new List<object>();
			for (int i = 0; i < seats.Count; i++)
			{
				Dynamic seat = new Dynamic
				{
					["name"] = seats[i].ToString("name"),
					["id"] = seats[i].ToLong("id"),
					["avatar"] = seats[i].ToLong("avatar")
				};
				copiedSeats.Add(seat);
			}
			return copiedSeats;
		}
	}
}
