/*
 * Drives the player's league group screen: it fetches league state through
 * LeagueModel.UpdateLeague, pushes the result into bindings and the static group list, and reports
 * outcomes through the On... callbacks. Init wires change handlers on the rank, score, id,
 * combined league and end-game bindings, then schedules the first FetchGroup with onInit true.
 * Those handlers mostly raise flags such as RankChange or ScoreChange, and a later FetchGroup
 * turns them into one callback and clears them. UpdateBehaviours runs the league-end countdown,
 * calls FinishLeague at zero and, while self-updating, refetches on a fixed interval.
 */
using Velleza;
using System;
using System.Collections.Generic;
using System.Linq;
using static Calrario.Model.LeagueModel;
using static Calrario.Model.LeagueInfoModel;
using static Calrario.Model.MyLeagueModel;
using OpenTK.Input;
using Calrario.Model;
using Android.Util;

namespace Calrario.Module
{
    public class LeagueModule : Group2D, IBindingContext
    {
        public Binding MyRank = new Binding(MyLeagueModel.Rank, LeagueModule.MyRankTag);
        public Binding MyLeague = new Binding(MyLeagueModel.LeagueId);
        public Binding MyLeagueCombined = new Binding(MyLeagueModel.CombinedLeagueId, LeagueModule.MyLeagueCombinedTag);
        public Binding MyRemainingPlayCount = new Binding(null, LeagueModule.MyRemainingPlayCountTag);
        public Binding MyGroupListCount = new Binding(null, MyGroupListCountTag);
        public Binding MyId = new Binding(GlobalModel.myId, LeagueModule.MyIdTag);
        public Binding MyScore = new Binding(MyLeagueModel.Score, LeagueModule.MyScoreTag);
        public Binding MyRankChange = new Binding(MyLeagueModel.RankChange, LeagueModule.MyRankChangeTag);
        public Binding PrevRank = new Binding(0);
        public Binding PrevLeagueInfo = new Binding();
        public Binding EndGame = new Binding(null, EndGameTag);
        public Binding SafeScreenR = new Binding(Device.screenSafeRight);
        public Binding Remaining = new Binding();
        /// <summary>
        /// Last countdown value pushed to Remaining; -1 never equals a value clamped at 0, so the
        /// first computed value is always published.
        /// </summary>
        float _lastRemaining = -1f;

        public Binding OldRank = new Binding(0);
        public Binding OldScore = new Binding(0);
        public Binding OldGroup = new Binding();
        public static Binding MyGroup = new Binding();

        public static ListBinding MyGroupList;
        public static ListBinding MyRankGroupList;

        public string GroupXml { get; set; }
        public string RankXml { get; set; }
        public static Sprite2D GroupListContainer;

        public bool SelfUpdate;

        float _remaining;
        bool _leagueFinished;
        public bool NewInLeague;
        public bool InstantPromote;
        public bool RankChange;
        public bool ScoreChange;
        /// <summary>
        /// Static, so shared by all instances; set only by FinishLeague (from SelfUpdate) and
        /// cleared by a fetch that no longer reports a restarting league.
        /// </summary>
        private static bool _selfUpdating = false;
        private static long _lastRefreshTime;
        private const long _refreshFrequency = 20000L;
        /// <summary>
        /// Added to the reported Rem before counting down, so the local countdown ends this many
        /// time units after Rem itself would.
        /// </summary>
        public const int LEAGUETIMEOFFSET = 70000;


        public const string MyScoreTag = "LeagueModule:MyScore";
        public const string MyIdTag = "LeagueModule:MyId";
        public const string MyRankTag = "LeagueModule:MyRank";
        public const string MyLeagueCombinedTag = "LeagueModule:MyLeagueCombined";
        public const string MyRemainingPlayCountTag = "LeagueModule:MyRemainingPlayCount";
        public const string MyRankChangeTag = "LeagueModule:MyRankChange";
        public const string MyGroupListCountTag = "LeagueModule:MyGroupListCount";
        public const string EndGameTag = "LeagueModule:EndGame";

        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnWelcomeLeague;
        public Action<Sprite2D> OnRankChanged;
        public Action<Sprite2D> OnScoreChanged;
        public Action<Sprite2D> OnLeagueChanged;
        public Action<Sprite2D> OnNotEligible;
        public Action<Sprite2D> OnLeagueFinish;
        public Action<Sprite2D> OnLobbyLoaded;
        public Action<Sprite2D> OnFirstFetch;
        public Action<Sprite2D> OnInstantPromote;
        public Action<Sprite2D> OnStatusFalse;

        public override void Init()
        {
            MyGroupList = new ListBinding()
            {
                Container = GroupListContainer,
                XmlPath = GroupXml
            };

            MyLeagueCombined.OnChange += (Sprite2D sender, object val, object old) =>
            {
                // Copies previous-league data on every combined league change, before the value
                // comparison below.
                if (MyLeagueModel.PrevRank > 0)
                {
                    PrevRank.Value = MyLeagueModel.PrevRank;
                    PrevLeagueInfo.Value = MyLeagueModel.PrevLeagueInfo;
                }

                // Repeats and a switch to 0 are ignored; only a new non-zero combined id refreshes
                // MyGroup and MyLeague from the current League.
                if (val != null && val.ToInt() != old.ToInt())
                {
                    if (val.ToInt() != 0)
                    {
                        MyGroup.Value = LeagueModel.League.MyLeagueInfo;
                        MyLeague.Value = LeagueModel.League.MyLeagueInfo.LeagueId;
                    }
                }

                return true;
            };

            MyRank.OnChange += (Sprite2D sender, object val, object old) =>
            {
                if (val == null) return true;

                // Only sets a flag; FetchGroup raises OnRankChanged later, and never on the
                // initial fetch.
                if (old.ToInt() != val.ToInt())
                {
                    RankChange = true;
                }
                return true;
            };

            MyScore.OnChange += (Sprite2D sender, object val, object old) =>
            {
                if (val.ToInt() != old.ToInt())
                {
                    ScoreChange = true;
                }
                return true;
            };

            MyId.OnChange += (Sprite2D sender, object val, object old) =>
            {
                // A different player id triggers a forced refetch of the group.
                if (val.ToLong() != old.ToLong())
                {
                    FetchGroup(false, true);
                }
                return true;
            };

            EndGame.OnChange += (Sprite2D sender, object val, object old) =>
            {
                // The value is read for newInLeague and instantPromote flags; a null value returns
                // false and changes nothing.
                if (val == null) return false;

                NewInLeague = val.ToBool("newInLeague");
                InstantPromote = val.ToBool("instantPromote");

                if (NewInLeague || InstantPromote)
                {
                    // Same ListVersion reset that FinishLeague makes, done here before the forced
                    // fetch for a new or instantly promoted player.
                    LeagueModel.League.ListVersion = -1;
                }

                FetchGroup(false, true);
                return true;
            };

            // Delayed so the first fetch runs after Init returns; onInit true makes it fill the
            // list, snapshot the Old values and raise OnFirstFetch.
            Timer.delay(() =>
            {
                FetchGroup(true, false);
            }, 1);

        }

        void FinishLeague()
        {
            // Both the countdown reaching 0 and a restarting state call this, but only the first
            // call per league end acts; FetchGroup clears the flag once the league is no longer
            // restarting.
            if (_leagueFinished) return;
            // Starting the refresh clock now makes the first self-update wait a full
            // _refreshFrequency instead of firing at once.
            _lastRefreshTime = Platform.RealTime;
            _leagueFinished = true;
            _selfUpdating = SelfUpdate;
            LeagueModel.League.ListVersion = -1;
            LeagueModel.League.State = LeagueModel.League.LEAGUE_STATE_RESTARTING;

            OnLeagueFinish?.Invoke(this);
        }

        /// <summary>
        /// async void, so callers do not wait for the fetch, and every call writes the shared
        /// LeagueModel.League.
        /// </summary>
        public async void FetchGroup(bool onInit, bool forced, bool autoUpdate = false)
        {
            // While self-updating, only autoUpdate calls fetch and other calls reuse the League
            // already held; when not self-updating, every call fetches.
            if ((_selfUpdating && autoUpdate) || !_selfUpdating)
            {
                LeagueModel.League = await LeagueModel.UpdateLeague(forced);
            }

            // Self-updating stays on only while the status is true and the state is still
            // restarting; any other result ends it and lets FinishLeague act again.
            if (!LeagueModel.League.LeagueStatus || LeagueModel.League.State != LeagueModel.League.LEAGUE_STATE_RESTARTING)
            {
                _leagueFinished = false;
                _selfUpdating = false;
            }

            if (!LeagueModel.League.LeagueStatus)
            {
                OnStatusFalse?.Invoke(this);
                return;
            }

            // An unsuccessful fetch or an empty LeagueInfo stops here, leaving every binding below
            // untouched.
            if (!LeagueModel.League.Success || LeagueInfoModel.LeagueInfo.Count == 0)
            {
                OnError?.Invoke(this);
                return;
            }

            // Subtracts the locally counted plays for this player: RemainingPlayCount 5 with 2
            // counted plays gives 3, and with 0 counted plays gives 5.
            MyRemainingPlayCount.Value = LeagueModel.PlayCount[$"{GlobalModel.myId}"].ToInt() == 0 ? LeagueModel.League.RemainingPlayCount : LeagueModel.League.RemainingPlayCount - LeagueModel.PlayCount[$"{GlobalModel.myId}"].ToInt();

            if (LeagueModel.League.State == LeagueModel.League.LEAGUE_STATE_NOTELIGIBLE)
            {
                OnNotEligible?.Invoke(this);
            }
            else if (LeagueModel.League.State == LeagueModel.League.LEAGUE_STATE_RESTARTING || LeagueModel.League.MyLeagueInfo.Rem < 0)
            {
                // A negative Rem is handled like a restarting league: the countdown shows 0, and
                // all pending change flags are dropped after FinishLeague.
                Remaining.Value = 0;
                MyGroup.Value = LeagueModel.League.MyLeagueInfo;
                OldGroup.Value = LeagueModel.League.MyLeagueInfo;

                FinishLeague();
                NewInLeague = RankChange = ScoreChange = InstantPromote = false;
            }
            else if (LeagueModel.League.State == LeagueModel.League.LEAGUE_STATE_INGROUP)
            {
                if (!InstantPromote)
                {
                    // Assigning an empty list first makes the binding's value change even when
                    // League.List is the same instance as before.
                    MyGroupList.Value = new List<GroupInfoModel>();
                    MyGroupList.Value = LeagueModel.League.List;
                    OldGroup.Value = LeagueModel.League.MyLeagueInfo;
                }
                
                MyGroup.Value = LeagueModel.League.MyLeagueInfo;
                MyGroupListCount.Value = LeagueModel.League.List.Count;
                OnLoaded?.Invoke(this);

                // At most one of these notifications fires per fetch, in this order: league change
                // (a previous rank exists), welcome, instant promotion, then rank change, which is
                // skipped on the first fetch.
                if (MyLeagueModel.PrevRank > 0)
                {
                    SetInitialValues();
                    OnLeagueChanged?.Invoke(this);
                    RankChange = ScoreChange = InstantPromote = false;
                }
                else if (NewInLeague)
                {
                    // The newcomer branch sets the model's RankChange to 1 and the instant
                    // promotion branch sets it to 2; MyRankChange mirrors that model value.
                    MyLeagueModel.RankChange = 1;
                    MyRankChange.Value = MyLeagueModel.RankChange.ToInt();
                    SetInitialValues();
                    OnWelcomeLeague?.Invoke(this);
                    NewInLeague = false;
                }
                else if (InstantPromote)
                {
                    MyLeagueModel.RankChange = 2;
                    MyRankChange.Value = MyLeagueModel.RankChange.ToInt();
                    OnInstantPromote?.Invoke(this);
                    RankChange = ScoreChange = InstantPromote = false;
                }
                else if (RankChange && !onInit)
                {
                    OnRankChanged?.Invoke(this);
                    RankChange = false;
                }

                // Score changes are reported independently of the chain above.
                if (ScoreChange)
                {
                    OnScoreChanged?.Invoke(this);
                    ScoreChange = false;
                }
            }


            // Runs for any state that passed the status and success checks, including not-eligible
            // and restarting, after the state-specific handling.
            if (onInit)
            {
                MyGroupList.Value = LeagueModel.League.List;
                SetInitialValues();
                OnFirstFetch?.Invoke(this);
            };

        }

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {

            base.UpdateBehaviours(time, isParentVisible);

            // Counts down only while Rem is positive; otherwise Remaining keeps its last value.
            if (LeagueModel.League != null && LeagueModel.League.Success && LeagueModel.League.LeagueStatus && LeagueModel.League.MyLeagueInfo != null && LeagueModel.League.MyLeagueInfo.Rem > 0)
            {
                // Seconds left, for example Rem 10000, offset 70000 and 30000 elapsed since
                // RemReceivedTime give (10000 + 70000 - 30000) / 1000 = 50, never below 0.
                _remaining = Mathf.Max(
                    (float)(LeagueModel.League.MyLeagueInfo.Rem + LEAGUETIMEOFFSET - (Platform.RealTime - LeagueModel.League.MyLeagueInfo.RemReceivedTime)) / 1000, 0
                );

                // Publishes only on a change, so FinishLeague is reached when the value first
                // becomes 0.
                if (_lastRemaining != _remaining)
                {
                    _lastRemaining = _remaining;
                    Remaining.Value = _remaining;
                    if (_remaining == 0)
                    {
                        FinishLeague();
                    }
                }
            }

            if (_selfUpdating)
            {
                // Fires once more than _refreshFrequency has passed or when the clock was never
                // started; autoUpdate true is the only kind of call that fetches while
                // self-updating.
                if (Platform.GetActualTimer() - _lastRefreshTime > _refreshFrequency || _lastRefreshTime == 0)
                {
                    _lastRefreshTime = Platform.RealTime;
                    FetchGroup(false, true, true);
                }
            }

        }

        /// <summary>
        /// Clears the previous rank in both model copies, so the league-change branch of FetchGroup
        /// stops firing.
        /// </summary>
        public void ResetPrevLeagueData()
        {
            MyLeagueModel.PrevRank = 0;
            MyLeagueModel.PrevLeagueInfo = null;
            LeagueModel.League.PrevRank = 0;
            LeagueModel.League.PrevLeagueInfo = null;
        }

        public void UpdateGroupList()
        {
            MyGroupList.Value = LeagueModel.League.List;
        }

        /// <summary>
        /// OldRank and OldScore keep the values from this moment while MyRank and MyScore go on
        /// changing.
        /// </summary>
        public void SetInitialValues()
        {
            OldRank.Value = MyRank.Value.ToInt();
            OldScore.Value = MyScore.Value.ToInt();
        }

    }
}
