/*
 * Caches the league response and refreshes it from the API at most once a minute, unless the
 * refresh is forced or the player changes. UpdateLeague first makes sure the league catalogue in
 * LeagueInfoModel is loaded, then fetches the group list and acts on State. Not-eligible clears
 * the stored ids. In-group ranks the list through CheckLeagueParameters, which runs
 * SaveRankChanges before SaveList. Restarting stores the league ids. Results are pushed to the UI
 * through CalrarioController.RefreshLeagueInfo and persisted in MyLeagueModel under the current
 * player id.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Velleza;
using Calrario.Net;

namespace Calrario.Model
{
	public class LeagueModel : JsonModel
	{
		public bool Success;
		public List<GroupInfoModel> List;
		public int RemainingPlayCount;
		public bool LeagueStatus;
		public bool NotModified;
		public int State;
		public int PrevRank;
		public MyLeagueInfoModel MyLeagueInfo = new MyLeagueInfoModel();
		/// <summary>
		/// Starts at -1, so the first request sends no known version; -1 is also sent whenever the
		/// player changes.
		/// </summary>
		public int ListVersion = -1;
		public MyLeagueInfoModel PrevLeagueInfo = new MyLeagueInfoModel();


		public int LEAGUE_STATE_NOTELIGIBLE = 1;
		public int LEAGUE_STATE_INGROUP = 2;
		public int LEAGUE_STATE_RESTARTING = 3;
		public override void Deserialize(object json)
		{
			if (json is null)
			{
				return;
			}
			base.Deserialize(json);
			Success = json.ToBool("success");
			if (((Dynamic)json).ContainsKey("groupList"))
			{
				List = JsonModel.Deserialize<List<GroupInfoModel>>(json.ToObject("groupList"));
			}
			RemainingPlayCount = json.ToInt("remPlayCount");
			if (((Dynamic)json).ContainsKey("leagueInfo"))
			{
				MyLeagueInfo = JsonModel.Deserialize<MyLeagueInfoModel>(json.ToObject("leagueInfo"));
			}
			// A missing leagueStatus counts as true and a missing notModified as false, so a bare
			// reply is treated as an active, changed list.
			LeagueStatus = ((Dynamic)json).ContainsKey("leagueStatus") ? json.ToBool("leagueStatus") : true;
			NotModified = ((Dynamic)json).ContainsKey("notModified") ? json.ToBool("notModified") : false;
			ListVersion = json.ToInt("listVersion");
			State = json.ToInt("state");
			PrevRank = json.ToInt("prevRank");
			if (((Dynamic)json).ContainsKey("prevLeagueInfo"))
			{
				PrevLeagueInfo = JsonModel.Deserialize<MyLeagueInfoModel>(json.ToObject("prevLeagueInfo"));
			}
		}
		/// <summary>
		/// Counts the plays made locally since the last refresh and pushes the remaining count:
		/// with 5 remaining from the server and 2 local plays, the UI gets 3.
		/// </summary>
		public void IncreasePlayCount()
		{
			PlayCount[$"{GlobalModel.myId}"] = PlayCount[$"{GlobalModel.myId}"].ToInt() + 1;
			CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyRemainingPlayCount", League.RemainingPlayCount - PlayCount[$"{GlobalModel.myId}"].ToInt());
		}

		public static LeagueModel League = new LeagueModel();

		public static long _lastRefreshTime;
		const long _refreshFrequency = 60 * 1000;

		/// <summary>
		/// Local play counts keyed by player id string; each real refresh in UpdateLeague resets
		/// the entry to 0.
		/// </summary>
		public static Dynamic PlayCount = new Dynamic();
		static long lastPlayerId = 0;
		public static async Task<LeagueModel> UpdateLeague(bool forced)
		{
			// The catalogue is reloaded when it is empty or another player is logged in, since
			// names and divisions are read from it by index.
			if (LeagueInfoModel.LeagueInfo.Count == 0 || lastPlayerId != GlobalModel.myId)
			{
				LeagueInfoModel.LeagueInfo = await Api.LeagueInfo();
			}
			// While the same player still has plays left by the local count, no request is made:
			// the stored league data is reset and the cached League is returned.
			if (lastPlayerId == GlobalModel.myId && PlayCount[$"{GlobalModel.myId}"].ToInt() < League.RemainingPlayCount && League.RemainingPlayCount != 0)
			{
				MyLeagueModel.ResetLeagueData();
				return League;
			}
			var currentVersion = League.ListVersion;
			// A new player gets version -1 and a forced refresh, so the previous player's cached
			// version is not sent.
			if (lastPlayerId != GlobalModel.myId)
			{
				currentVersion = -1;
				forced = true;
			}
			// Refreshes when forced, when more than 60000 ms have passed since the last refresh,
			// or on the first call while _lastRefreshTime is still 0.
			if (forced || Platform.GetActualTimer() - _lastRefreshTime > _refreshFrequency || _lastRefreshTime == 0)
			{
				lastPlayerId = GlobalModel.myId;
				PlayCount[$"{GlobalModel.myId}"] = 0;
				_lastRefreshTime = Platform.RealTime;
				var newLeague = await Api.LeagueList(currentVersion);
				var notModified = newLeague.NotModified;
				// A not-modified reply is kept out only when the cached League is itself valid;
				// otherwise the new reply replaces it.
				if (!notModified || !League.LeagueStatus || !League.Success)
				{
					League = newLeague;
				}
				if (!League.LeagueStatus || !League.Success)
				{
					return League;
				}
				// A positive PrevRank means a previous league result arrived; the old rank list is
				// cleared, so rank-change codes start over.
				if (League.PrevRank > 0)
				{
					MyLeagueModel.OldRankList = null;
					MyLeagueModel.PrevRank = League.PrevRank;
					MyLeagueModel.PrevLeagueInfo = League.PrevLeagueInfo;
				}
				if (notModified)
				{
					// nothing changed, don't do anything.
				}
				else if (League.State == League.LEAGUE_STATE_NOTELIGIBLE)
				{
					MyLeagueModel.LeagueId = 0;
					MyLeagueModel.CombinedLeagueId = 0;
				}
				else if (League.State == League.LEAGUE_STATE_INGROUP || League.MyLeagueInfo.Rem > 0)
				{
					// In-group, or any state with remaining time Rem above zero, gets the full
					// ranking pass.
					CheckLeagueParameters(League);
				}
				else if (League.State == newLeague.LEAGUE_STATE_RESTARTING)
				{
					MyLeagueModel.LeagueId = League.MyLeagueInfo.LeagueId;
					MyLeagueModel.CombinedLeagueId = League.MyLeagueInfo.CombinedId;
					CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyLeagueCombined", MyLeagueModel.CombinedLeagueId);
				}
			}
			return League;
		}
		private static void CheckLeagueParameters(LeagueModel League)
		{
			// Sorts by score descending, with ties by Id ascending, so ranks are stable: scores 80
			// (id 3), 50 (id 7) and 50 (id 2) become ids 3, 2, 7, and player 7 gets rank 3.
			League.List = League.List.OrderByDescending(o => o.Score).ThenBy(o => o.Id).ToList();
			CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyGroupListCount", League.List.Count);
			bool isInGroup = false;
			for (int i = 0; i < League.List.Count; i++)
			{
				if (League.List[i].Id == GlobalModel.myId)
				{
					isInGroup = true;
					MyLeagueModel.Score = League.List[i].Score;
					CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyScore", MyLeagueModel.Score);
					MyLeagueModel.LeagueId = League.MyLeagueInfo.LeagueId;
					MyLeagueModel.CombinedLeagueId = League.MyLeagueInfo.CombinedId;
					MyLeagueModel.Rank = i + 1;
					CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyLeague", MyLeagueModel.LeagueId);
					CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyLeagueCombined", MyLeagueModel.CombinedLeagueId);
					CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyRank", i + 1);
				}
			}
			// SaveRankChanges compares against the previous OldRankList, so it must run before
			// SaveList overwrites that list with these ranks.
			if (isInGroup)
			{
				SaveRankChanges();
				SaveList();
			}
		}

		static void SaveRankChanges()
		{
			long oldRank;
			long playerId;
			Dynamic RankChangeLists = new Dynamic();
			// The codes per player are 1 for new or unknown, 2 for moved up and 0 for moved down;
			// otherwise the previous code is kept. With no stored list for this player, every
			// entry gets 1.
			if (MyLeagueModel.OldRankList.ContainsKey($"{GlobalModel.myId}"))
			{
				for (var rank = 0; rank < League.List.Count; rank++)
				{
					playerId = League.List[rank].Id;
					oldRank = MyLeagueModel.OldRankList[$"{GlobalModel.myId}"].ToInt($"{playerId}");

					//Liste degisti yada yeni giriyor
					if (oldRank <= 0)
					{
						RankChangeLists[$"{playerId}"] = 1;
					}
					else if (oldRank > rank + 1)      //Yukseliyor
					{
						// Old rank 4, now at index 1 (rank 2): 4 > 2, so the code is 2.
						RankChangeLists[$"{playerId}"] = 2;
					}
					else if (oldRank < rank + 1)     //Dusuyor
					{
						RankChangeLists[$"{playerId}"] = 0;
					}
					else
					{
						RankChangeLists[$"{playerId}"] = MyLeagueModel.RankChangeList[$"{GlobalModel.myId}"].ToInt($"{playerId}");
					}

				}
			}
			else
			{
				for (int i = 0; i < League.List.Count; i++)
				{
					playerId = League.List[i].Id;
					RankChangeLists[$"{playerId}"] = 1;
				}
			}
			MyLeagueModel.RankChangeList = RankChangeLists;
			League.List.ForEach(item => item.SetRankChange());
			// Rank was set from this same list in CheckLeagueParameters, so Rank - 1 is this
			// player's row.
			MyLeagueModel.RankChange = League.List[MyLeagueModel.Rank - 1].RankChange;
			CalrarioController.instance.RefreshLeagueInfo("LeagueModule:MyRankChange", MyLeagueModel.RankChange);
		}
		static void SaveList()
		{
			Dynamic OldRankLists = new Dynamic();
			// Stores 1-based ranks keyed by player id for the next comparison.
			for (int i = 0; i < League.List.Count; i++)
			{
				OldRankLists[$"{League.List[i].Id}"] = i + 1;
			}

			MyLeagueModel.OldRankList = OldRankLists;
		}
	}
}
