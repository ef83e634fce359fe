/*
 * Holds three leaderboard lists and caches the last complete fetch in static fields shared by all
 * callers. Refresh calls the API only when no fetch has been stored yet or the stored one is older
 * than five minutes. It keeps a result only if all three lists parsed, and otherwise returns the
 * previous model, which is null before the first success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrario.Net;
using Velleza;

namespace Calrario.Model
{
	public class LeaderBoardModel : JsonModel
	{
		public List<LeaderBoardRow> General;
		public List<LeaderBoardRow> Daily;
		public List<LeaderBoardRow> Xp;

		private static LeaderBoardModel _leaderBoardModel;
		private static long _lastFetchedTime = 0;
		private static long _refreshFrequency = 1000 * 60 * 5; //5 minute

		public static async Task<LeaderBoardModel> Refresh()
		{
			// Example: after a fetch at 1,000,000 ms, a call at 1,200,000 returns the cache, and a
			// call at 1,300,001 is past the 300,000 limit and fetches again.
			if(Platform.RealTime - _lastFetchedTime > _refreshFrequency || _lastFetchedTime == 0)
			{
				var model = await Api.LeaderBoard<LeaderBoardModel>();
				if(model.General != null && model.Daily != null && model.Xp != null)
				{
					_leaderBoardModel = model;
					_lastFetchedTime = Platform.RealTime;
				}	
			}
			
			return _leaderBoardModel;
		}
		
		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);

			General = Deserialize<List<LeaderBoardRow>>(json.ToObject("general"));
			Daily = Deserialize<List<LeaderBoardRow>>(json.ToObject("daily"));
			Xp = Deserialize<List<LeaderBoardRow>>(json.ToObject("xp"));
		}
	}

	public class LeaderBoardRow : JsonModel
	{
		public string Nick;
		public long Money;
		public int RankId;
		public long PlayerId;
		public long AvatarId;
		public string Country;
		public long FacebookId;
		public long Level;
		public long XP;

		public bool IsMe
		{
			get {
				return GlobalModel.myId == PlayerId;
			}
		}

		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);

			Nick = json.ToString("nick");
			Money = json.ToLong("money");
			RankId = json.ToInt("rank");
			PlayerId = json.ToLong("id");
			AvatarId = json.ToLong("avatar");
			FacebookId = json.ToLong("faceId");
			Level = json.ToLong("level");
			XP = json.ToLong("xp");
    	
			// Country stays null when the remote config hides flags.
			if(!RemoteConfigParams.HideFlag)
			{
				Country = json.ToString("country");
			}	
		}
	}
}
