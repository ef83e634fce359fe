/*
 * Persists the current player's league state across sessions through Storage. Each persisted
 * property keeps one dictionary under its own key, mapping player id strings to values. Setters
 * load, change and save that dictionary, so other players' entries stay intact. Score and
 * RankChange live only in memory. ResetLeagueData writes the empty state for the current player.
 */
using Velleza;

namespace Calrario.Model
{
	public class MyLeagueModel
	{

		const string GroupRankKey = "__grouprankkey__";
		public static int Rank
		{
			get
			{
				// For stored {"42": 3}, player 42 reads 3 and any other player reads -1, the value
				// used for no entry.
				Dynamic GroupRanks = Storage.Load<Dynamic>(GroupRankKey);
				if (GroupRanks is null || !GroupRanks.ContainsKey($"{GlobalModel.myId}"))
				{
					return -1;
				}
				return GroupRanks.ToInt($"{GlobalModel.myId}");
			}
			set
			{
				// Loading before saving keeps every other player's stored rank.
				Dynamic GroupRanks = Storage.Load<Dynamic>(GroupRankKey) ?? new Dynamic();
				GroupRanks[$"{GlobalModel.myId}"] = value;
				Storage.Save(GroupRankKey, GroupRanks);
			}
		}
		const string LeagueIdKey = "__leagueidkey__";
		public static int LeagueId
		{
			get
			{
				Dynamic LeagueIds = Storage.Load<Dynamic>(LeagueIdKey);
				if (LeagueIds is null || !LeagueIds.ContainsKey($"{GlobalModel.myId}"))
				{
					return -1;
				}
				return LeagueIds.ToInt($"{GlobalModel.myId}");
			}
			set
			{
				Dynamic LeagueIds = Storage.Load<Dynamic>(LeagueIdKey) ?? new Dynamic();
				LeagueIds[$"{GlobalModel.myId}"] = value;
				Storage.Save(LeagueIdKey, LeagueIds);
			}
		}
		const string CombinedLeagueIdKey = "__combinedleagueidkey__";
		public static int CombinedLeagueId
		{
			get
			{
				Dynamic LeagueIds = Storage.Load<Dynamic>(CombinedLeagueIdKey);
				if (LeagueIds is null || !LeagueIds.ContainsKey($"{GlobalModel.myId}"))
				{
					return -1;
				}
				return LeagueIds.ToInt($"{GlobalModel.myId}");
			}
			set
			{
				Dynamic LeagueIds = Storage.Load<Dynamic>(CombinedLeagueIdKey) ?? new Dynamic();
				LeagueIds[$"{GlobalModel.myId}"] = value;
				Storage.Save(CombinedLeagueIdKey, LeagueIds);
			}
		}
		public static long Score { get; set; }

		public static int RankChange { get; set; }
		/*eski sıralama listesi*/
		const string LeagueListKey = "__leaguelistkey__";
		public static Dynamic OldRankList
		{
			get
			{
				// Returns the whole stored dictionary keyed by player, not just this player's
				// entry, and callers index it by GlobalModel.myId; missing data gives an empty
				// Dynamic.
				Dynamic OldRankLists = Storage.Load<Dynamic>(LeagueListKey);
				if (OldRankLists is null || !OldRankLists.ContainsKey($"{GlobalModel.myId}"))
				{
					return new Dynamic();
				}
				return OldRankLists;
			}
			set
			{
				Dynamic OldRankLists = Storage.Load<Dynamic>(LeagueListKey) ?? new Dynamic();
				OldRankLists[$"{GlobalModel.myId}"] = value;
				Storage.Save(LeagueListKey, OldRankLists);
			}
		}
		const string RankChangeKey = "__rankchangekey__";
		public static Dynamic RankChangeList
		{
			get
			{
				// Same shape as OldRankList: each player's entry maps player ids to the codes 0, 1
				// or 2 written by LeagueModel.SaveRankChanges.
				Dynamic RankChangeLists = Storage.Load<Dynamic>(RankChangeKey);
				if (RankChangeLists is null || !RankChangeLists.ContainsKey($"{GlobalModel.myId}"))
				{
					return new Dynamic();
				}
				return RankChangeLists;
			}
			set
			{
				Dynamic RankChangeLists = Storage.Load<Dynamic>(RankChangeKey) ?? new Dynamic();
				RankChangeLists[$"{GlobalModel.myId}"] = value;
				Storage.Save(RankChangeKey, RankChangeLists);
			}
		}
		const string PrevRankKey = "__prevrankkey__";
		public static int PrevRank
		{
			get
			{
				Dynamic prevRanks = Storage.Load<Dynamic>(PrevRankKey);
				if (prevRanks != null && prevRanks.ContainsKey($"{GlobalModel.myId}"))
				{
					return prevRanks.ToInt($"{GlobalModel.myId}");
				}
				return -1;
			}
			set
			{
				Dynamic prevRanks = Storage.Load<Dynamic>(PrevRankKey) ?? new Dynamic();
				prevRanks[$"{GlobalModel.myId}"] = value;
				Storage.Save(PrevRankKey, prevRanks);
			}
		}
		const string PrevLeagueInfoKey = "__prevleagueinfokey__";
		public static MyLeagueInfoModel PrevLeagueInfo
		{
			get
			{
				Dynamic prevLeagueInfo = Storage.Load<Dynamic>(PrevLeagueInfoKey);
				if (prevLeagueInfo != null && prevLeagueInfo.ContainsKey($"{GlobalModel.myId}"))
				{
					// Rebuilt through MyLeagueInfoModel.Deserialize from the keys its Serialize
					// wrote; no entry gives null.
					return JsonModel.Deserialize<MyLeagueInfoModel>(prevLeagueInfo[$"{GlobalModel.myId}"]);
				}
				return null;
			}
			set
			{
				Dynamic prevLeagueInfo = Storage.Load<Dynamic>(PrevLeagueInfoKey) ?? new Dynamic();
				prevLeagueInfo[$"{GlobalModel.myId}"] = JsonModel.Serialize(value);
				Storage.Save(PrevLeagueInfoKey, prevLeagueInfo);
			}
		}

		public static void ResetLeagueData()
		{
			// Zeros differ from the -1 the getters return for no entry, so a reset player reads 0.
			Rank = 0;
			LeagueId = 0;
			CombinedLeagueId = 0;
			Score = 0;
			// 1 is the code SaveRankChanges uses for a new or unknown position.
			RankChange = 1;
			OldRankList = null;
			RankChangeList = null;
			PrevRank = 0;
			PrevLeagueInfo = null;
		}
	}
}
