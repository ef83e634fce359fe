/*
 * Holds the player's timed events and bonuses in static lists and maps, along with small rating
 * and bonus data holders. Setup fetches event descriptions once when none are cached, deserializes
 * the server's event list, sorts it by Id and calls Init on each event. Init turns the server end
 * time into a local timer deadline, sets the display order and counts new and completed events,
 * and GetEvents then re-sorts the list for display. BonusModel.Refresh rebuilds bonuses from a
 * server map, stamping a local receive time that the countdown properties measure against, and
 * reports each bonus to the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velleza;
using System.Threading.Tasks;
using Calrario.Net;

namespace Calrario.Model
{
    public class EventModel : JsonModel
	{
		/// <summary>
		/// These values are the primary sort key in GetEvents, so completed-but-unclaimed events
		/// (0) come before incomplete (1) and claimed (2) ones.
		/// </summary>
		public enum EventOrder
		{
			Complete,
			InComplete,
			Claimed
		}

		public int Id;
		public string? Description;
		public long Money;
		public long EndTime;
		public int Status;
		public int Progress;
		public int Total;
		public int Index;
		public string? Name;
		public int Order;
		public string? Completion;

		/// <summary>
		/// Setup, ClearEvents and GetEvents replace this list rather than changing it in place, so
		/// a list obtained earlier is not updated by later calls.
		/// </summary>
		private static List<EventModel>? Events = new List<EventModel>();

		public const string TagCompletedEvents = "CompletedEvents";
		public const string TagNewEvents = "NewEvents";
		
		/// <summary>
		/// Counts events with status 0 from the last Setup; it is reset to zero at the start of
		/// each Setup and incremented in Init.
		/// </summary>
		public static int NewEvents
		{
			get;
			private set;
		}
		
		public static int CompletedEvents
		{
			get;
			internal set;
		}

		public static void ClearEvents()
		{
			Events = new List<EventModel>();
		}

		/// <summary>
		/// Sorts by order bucket, then higher progress first, then earlier deadline, and stores the
		/// sorted list back, so Get and later calls see this order too.
		/// </summary>
		public static List<EventModel> GetEvents()
		{
            Events =
                Events
                .OrderBy(x => x.Order)
                .ThenByDescending(x => x.Progress)
                .ThenBy(x => x.EndTime)
                .ToList();
			return Events;
		}

		/// <summary>
		/// Linear scan by Id; returns null when no event matches, including after ClearEvents.
		/// </summary>
		public static EventModel? Get(int id)
		{
			for (int i = 0; i < Events!.Count; i++)
			{
				if (Events[i].Id == id)
				{
					return Events[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The description request runs only while the cached list is empty. Init must run exactly
		/// once per event because it rewrites EndTime, and Setup calls it only on freshly
		/// deserialized events.
		/// </summary>
		public static async Task<bool> Setup(List<object> events, long serverTime)
		{
			NewEvents = CompletedEvents = 0;
			if (EventDescModel.EventDescs!.Count == 0)
			{
				var eventResponse = await Api.GetEventDescriptions<List<EventDescModel>>();
				EventDescModel.EventDescs = eventResponse!.OrderBy(c => c.Id).ToList();
			}
			
			Events = Deserialize<List<EventModel>>(events);

			// Sorting by Id gives each event a stable position, and Init uses that position, not
			// the Id, to pick its description, so the i-th event by Id gets the i-th description
			// by Id.
			Events = Events!.OrderBy(c => c.Id).ToList();
			int i = 0;
			foreach (EventModel e in Events)
			{
				e.Init(serverTime, i);
				i++;
			}
			return true;
		}

		/// <summary>
		/// EndTime arrives in the same unit as serverTime, and the difference is multiplied by
		/// 60000, so one unit becomes a minute of local timer milliseconds; the +1 adds one unit.
		/// Example: EndTime 100 and serverTime 90 give 11 × 60000 = 660000 added to the current
		/// timer, so RemainingMins reads 11 right after. Calling Init twice would shift the
		/// deadline again.
		/// </summary>
		public void Init(long serverTime, int index)
		{
			this.EndTime = (this.EndTime + 1 - serverTime) * 60000L + Platform.GetActualTimer();
			this.Index = index;
			// Status 0 counts as new, 1 as completed but unclaimed, and anything else as claimed.
			if (this.Status == 0)
			{
				this.Order = (int)EventOrder.InComplete;
				NewEvents++;
			}
			else if (this.Status == 1)
			{
				this.Order = (int)EventOrder.Complete;
				CompletedEvents++;
			}
			else
			{
				this.Order = (int)EventOrder.Claimed;
			}
			// For example, Progress 3 and Total 10 give "3/10".
			this.Completion = this.Progress.ToString()! + "/" + this.Total.ToString()!;
			// When there are fewer descriptions than events, the later events keep a null Name and
			// Description.
			if (EventDescModel.EventDescs!.Count - 1 < index)
				return;
			this.Name = EventDescModel.EventDescs[index].Name;
			this.Description = EventDescModel.EventDescs[index].Desc;
		}

		public override void Deserialize(object json)
		{
			if (json == null)
				return;
			base.Deserialize(json);
			this.Id = json.ToInt("i");
			this.Money = json.ToLong("m");
			this.EndTime = json.ToLong("t");
			this.Status = json.ToInt("s");
			this.Progress = json.ToInt("p");
			this.Total = json.ToInt("c");
		}

		/// <summary>
		/// Whole minutes left until the local deadline, truncated toward zero and never below 0.
		/// </summary>
		public int RemainingMins
		{
			get
			{
				return Math.Max(0, (int)((EndTime - Platform.GetActualTimer()) / 60000L));
            }
		}
	}

	/// <summary>
	/// EventDescs is a static cache that EventModel.Setup fills, sorted by Id.
	/// </summary>
	public class EventDescModel : JsonModel
	{
		public static List<EventDescModel>? EventDescs { get; set; } = new List<EventDescModel>();

        public string? Name;
		public int Id;
		public string? Desc;
		public override void Deserialize(object json)
		{
			if (json == null)
				return;
			base.Deserialize(json);
			Name = json.ToString("name");
			Id = json.ToInt("id");
			Desc = json.ToString("desc");
		}
	}

	public class RateMeModel
	{
		public int Success { get; set; }
		public bool Completed { get; set; }
		public double NextDate { get; set; }
		public RateMeModel(bool completed, int success, double nextDate)
		{
			Completed = completed;
			Success = success;
			NextDate = nextDate;
		}
	}

	public class RateModel
	{
		public int PlayScore { get; set; }
		public bool RatedBefore { get; set; }
		public double NextRateDate { get; set; }
		public double FirstDayDate { get; set; }
		public bool IsFirstDay{ get; set; }
		/// <summary>
		/// playCount is stored as PlayScore and firstDayRate as FirstDayDate.
		/// </summary>
		public RateModel(int playCount, bool ratedBefore, double nextRateDate = 0d, bool isFirstDay = false, double firstDayRate = 0d)
		{
			PlayScore = playCount;
			RatedBefore = ratedBefore;
			NextRateDate = nextRateDate;
			IsFirstDay = isFirstDay;
			FirstDayDate = firstDayRate;
		}
	}

	public class Ask2RateModel : JsonModel
	{
		public bool RatedBefore { get; set; }
		public override void Deserialize(object json)
		{
			if (json == null)
				return;
			base.Deserialize(json);
			RatedBefore = json.ToBool("isRated");
		}
	}

    /// <summary>
    /// Claim details passed to the controller on refresh; only a deferred Refresh stores them for
    /// GetBonusClaimInfo.
    /// </summary>
    public class BonusClaimInfo
    {
        public int Index;
        public long Money;
        public Dynamic? Extra;
    }

    public class BonusItemModel
    {
        public int Duration;
        public long Money;
        public bool IsClaimed;
        public bool IsCurrent;
    }

    /// <summary>
    /// The static Refresh methods replace instances rather than update them, and the static maps
    /// keyed by bonus id are shared by the whole process.
    /// </summary>
    public class BonusModel
    {
        /// <summary>
        /// The Type field below uses the namespace-level BonusType, not this nested enum.
        /// </summary>
        public enum BonusType
        {
            Soon, 
            Interval,
            PlayCount,
            Entrance
        }
        /// <summary>
        /// UpdateSelf sets this so each instance sends only one BonusCheck; a bonus rebuilt by
        /// Refresh(Dynamic) starts with it false.
        /// </summary>
        public bool _refreshing = false;
        public string Id;
        public Calrario.Model.BonusType Type;
        public int CurrentIndex;
        public int AdBonusMultiplier;
        public int Duration;
        public long ReceiveTime;
        public bool IsWaiting;
        public long NextRefreshTime;
        public List<BonusItemModel> Items = new List<BonusItemModel>();
        public int Order;
        public int PlayRestriction;

        /// <summary>
        /// Id of the player whose bonuses were last loaded; it stays zero until the first Refresh.
        /// </summary>
        private static long _lastBonusPlayerId;
        private static Dictionary<string, BonusModel> _bonusMap = new Dictionary<string, BonusModel>();
        private static Dictionary<string, BonusClaimInfo> _bonusClaimInfo = new Dictionary<string, BonusClaimInfo>();

        /// <summary>
        /// NextRefreshTime minus the RealTime elapsed since ReceiveTime divided by 1000, clamped at
        /// 0. Example: NextRefreshTime 300 with 120000 elapsed gives 180.
        /// </summary>
        public int RemainingRefresh
        {
            get
            {
                return Mathf.Max((int)(NextRefreshTime - (Platform.RealTime - ReceiveTime) / 1000), 0);
            }
        }

        /// <summary>
        /// The same countdown, measured against Duration.
        /// </summary>
        public int Remaining
        {
            get
            {
                return Math.Max((int)(Duration - (Platform.RealTime - ReceiveTime) / 1000), 0);
            }
        }

        /// <summary>
        /// Null when CurrentIndex lies outside Items, for example -1 or past the last item.
        /// </summary>
        public BonusItemModel? Current
        {
            get
            {
                if (CurrentIndex < 0 || CurrentIndex >= Items.Count)
                    return null;
                return Items[CurrentIndex];
            }
        }

        public List<Object> ItemsAsObject
        {
            get
            {
                return Items.ConvertAll(b => (Object)b);
            }
        }

        /// <summary>
        /// False before any Refresh and after the logged-in player id changes, so callers can tell
        /// when the map holds another player's bonuses.
        /// </summary>
        public static bool Initialized
        {
            get
            {
                return _lastBonusPlayerId != 0 && GlobalModel.myId == _lastBonusPlayerId;
            }
        }

        /// <summary>
        /// Restarts the countdown from the current item's Duration at the present RealTime; does
        /// nothing when the bonus is not waiting.
        /// </summary>
        public void ClearWaitingState()
        {
            if (IsWaiting == true)
            {
                this.Duration = Current.Duration;
                this.ReceiveTime = Platform.RealTime;
                this.IsWaiting = false;
            }
        }

        /// <summary>
        /// A restriction counter drops only while the bonus is not waiting and its countdown has
        /// run out. For PlayCount bonuses, Duration drops by one on each call and the controller is
        /// notified each time.
        /// </summary>
        public static void UpdatePlayCount()
        {
            foreach (string key in _bonusMap.Keys)
            {
                BonusModel bonus = _bonusMap[key];
                if (bonus.PlayRestriction > 0 && bonus.IsWaiting == false && bonus.Remaining <= 0)
                {
                    bonus.PlayRestriction--;
                }
                if (bonus.Type == Calrario.Model.BonusType.PlayCount && bonus.IsWaiting == false && bonus.Duration > 0)
                {
                    bonus.Duration--;
                    CalrarioController.instance.RefreshBonus(bonus.Id, null);
                }
            }
        }

        /// <summary>
        /// Each entry's "d" map holds the type and the item list, and the entry itself holds the
        /// index, duration, multiplier, waiting flag, refresh time, order and restriction.
        /// ReceiveTime is stamped now, so Remaining and RemainingRefresh count from the moment of
        /// refresh.
        /// </summary>
        public static void Refresh(Dynamic map)
        {
            _lastBonusPlayerId = GlobalModel.myId;
            foreach (string bonusId in map.Keys)
            {
                Dynamic bonusEntry = map[bonusId] as Dynamic;
                Dynamic data = bonusEntry["d"] as Dynamic;
                BonusModel bonus = new BonusModel
                {
                    Id = bonusId,
                    Type = (Calrario.Model.BonusType)data.ToInt("t"),
                    CurrentIndex = bonusEntry.ToInt("c"),
                    Duration = bonusEntry.ToInt("r"),
                    AdBonusMultiplier = bonusEntry.ToInt("adm"),
                    IsWaiting = bonusEntry.ToBool("w"),
                    ReceiveTime = Platform.RealTime,
                    NextRefreshTime = bonusEntry.ToLong("n"),
                    Order = bonusEntry.ToInt("o"),
                    PlayRestriction = bonusEntry.ToInt("rc"),
                };
                var items = data["l"] as List<object>;
                foreach (Object item in items!)
                {
                    // Items.Count before Add is this item's position, so with CurrentIndex 2,
                    // items 0 and 1 are claimed and item 2 is current.
                    bonus.Items.Add(new BonusItemModel
                    {
                        Duration = item.ToInt("d"),
                        Money = item.ToLong("m"),
                        IsClaimed = bonus.CurrentIndex > bonus.Items.Count,
                        IsCurrent = bonus.CurrentIndex == bonus.Items.Count
                    });
                }
                _bonusMap[bonusId] = bonus;
                BonusClaimInfo? claim = null;
                // Claim info read from "m" goes only to the controller; it is not stored in
                // _bonusClaimInfo.
                if (bonusEntry.ContainsKey("m"))
                {
                    Dynamic moneyMap = bonusEntry.ToDynamic("m");
                    claim = new BonusClaimInfo
                    {
                        Index = moneyMap.ToInt("c"),
                        Money = moneyMap.ToLong("m")
                    };
                }
                CalrarioController.instance.RefreshBonus(bonusId, claim);
            }
        }

        /// <summary>
        /// Stores the given instance and keeps the claim for GetBonusClaimInfo only when deferred
        /// is true; resetting ReceiveTime restarts the countdowns now.
        /// </summary>
        public static void Refresh(BonusModel bonus, BonusClaimInfo claim, bool deferred = false)
        {
            _lastBonusPlayerId = GlobalModel.myId;
            _bonusMap[bonus.Id] = bonus;
            if (deferred == true)
            {
                _bonusClaimInfo[bonus.Id] = claim!;
            }
            bonus.ReceiveTime = Platform.RealTime;
            CalrarioController.instance.RefreshBonus(bonus.Id, claim);
        }

        public void UpdateSelf()
        {
            if (_refreshing == false)
            {
                GameNetwork.sendPlayerEvent("BonusCheck", this.Id);
                _refreshing = true;
            }
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public static BonusModel Get(string id)
        {
            if (_bonusMap.TryGetValue(id, out var ret))
                return ret;
            return null;
        }

        /// <summary>
        /// Returns null when no deferred claim was stored for the id.
        /// </summary>
        public static BonusClaimInfo GetBonusClaimInfo(string id)
        {
            if (_bonusClaimInfo.TryGetValue(id, out var ret))
                return ret;
            return null;
        }
    }
}
