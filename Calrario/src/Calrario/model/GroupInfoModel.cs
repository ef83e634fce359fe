/*
 * One player row of a league group list, read from JSON. RankChange is not in the payload:
 * SetRankChange reads it from MyLeagueModel.RankChangeList, so LeagueModel.SaveRankChanges must
 * store that list first.
 */
using Velleza;
namespace Calrario.Model
{

	public class GroupInfoModel : JsonModel
	{
		public string Nick;
		public long Score;
		public long AvatarId;
		public long Id;
		public int RankChange;
		public override void Deserialize(object json)
		{
			if (json is null)
			{
				return;
			}

			base.Deserialize(json);
			Nick = json.ToString("nick");
			Score = json.ToLong("score");
			AvatarId = json.ToLong("avatar");
			Id = json.ToLong("playerid");
		}

		public void SetRankChange()
		{
			RankChange = MyLeagueModel.RankChangeList[$"{GlobalModel.myId}"].ToInt($"{Id}");
		}
	}
}
