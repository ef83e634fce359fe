/*
 * Describes the player's own league standing as received from the server. Serialize and
 * Deserialize use the same keys, so MyLeagueModel.PrevLeagueInfo can store it and load it back.
 * Localised names and Duration are looked up in the LeagueInfoModel catalogue at index LeagueId -
 * 1, with a fallback when the lookup fails. NextDivision walks that catalogue's division lists.
 */
using Velleza;
namespace Calrario.Model
{

	public class MyLeagueInfoModel : JsonModel
	{
		public int PromoteZone { get; set; }
		public double Rem { get; set; }
		public double RemReceivedTime { get; set; }
		public string NameTR
		{
			get
			{
				try
				{
					// Any failed lookup, such as an id outside the catalogue, yields an empty
					// name.
					return LeagueInfoModel.LeagueInfo[LeagueId - 1].NameTR;
				}
				catch
				{
					return "";
				}
			}
		}
		public string NameEN
		{
			get
			{
				try
				{
					return LeagueInfoModel.LeagueInfo[LeagueId - 1].NameEN;
				}
				catch
				{
					return "";
				}
			}
		}
		public string NameDE
		{
			get
			{
				try
				{
					return LeagueInfoModel.LeagueInfo[LeagueId - 1].NameDE;
				}
				catch
				{
					return "";
				}
			}
		}
		public string NextDivision
		{
			get
			{
				// Uses the stored MyLeagueModel.LeagueId rather than this instance's LeagueId.
				var info = LeagueInfoModel.LeagueInfo;
				// No stored league (-1) or a reset one (0) has no next division either.
				if (info.Count < MyLeagueModel.LeagueId || MyLeagueModel.LeagueId < 1)
				{
					return "";
				}

				var currentLeagueDivs = info[MyLeagueModel.LeagueId - 1].Divisions;
				// The last league has no next one, so the current list is reused and its last
				// division wraps to its first.
				var nextLeagueDivs = (MyLeagueModel.LeagueId < info.Count) ? info[MyLeagueModel.LeagueId].Divisions : currentLeagueDivs;
				string newDivision = null;

				// With divisions A, B, C: B gives C, and C gives the first division of the next
				// league; a Division not in the list returns null.
				for (var i = 0; i < currentLeagueDivs.Count; i++)
				{
					if (currentLeagueDivs[i].ToString() == Division)
					{
						if (i + 1 < currentLeagueDivs.Count)
						{
							newDivision = currentLeagueDivs[i + 1].ToString();
						}
						else
						{
							newDivision = nextLeagueDivs[0].ToString();
						}
						break;
					}
				}

				return newDivision;
			}
		}
		public long Duration
		{
			get
			{
				try
				{
					var info = LeagueInfoModel.LeagueInfo;
					// Catalogue duration divided by 1000: 86400000 gives 86400, and a failed
					// lookup gives 1.
					return info[MyLeagueModel.LeagueId - 1].Duration / 1000;
				}
				catch
				{
					return 1;
				}
			}
		}
		public int DemoteZone { get; set; }
		public int LeagueId { get; set; }
		public long? InstantScore { get; set; }
		public int GroupSize { get; set; }
		public string Division { get; set; }
		public bool InstaPromoteDivChange { get; set; }
		public int CombinedId { get; set; }
		public override object Serialize()
		{
			var serialized = new Dynamic()
			{
				["promotioncount"] = PromoteZone,
				["rem"] = Rem,
				["degradecount"] = DemoteZone,
				["id"] = LeagueId,
				["instantscore"] = InstantScore,
				["groupsize"] = GroupSize,
				["division"] = Division,
				["promotediv"] = InstaPromoteDivChange,
				["combinedid"] = CombinedId
			};

			return serialized;
		}

		public override void Deserialize(object json)
		{
			if (json is null)
			{
				return;
			}

			base.Deserialize(json);
			PromoteZone = json.ToInt("promotioncount");
			Rem = json.ToLong("rem");
			// Stamps when Rem was read, on Platform.RealTime; Serialize does not write this back.
			RemReceivedTime = Platform.RealTime;

			DemoteZone = json.ToInt("degradecount");
			LeagueId = json.ToInt("id");

			if (((Dynamic)json).ContainsKey("instantscore"))
			{
				// Without the key, InstantScore keeps its previous value, which is null on a new
				// instance.
				InstantScore = json.ToLong("instantscore");
			}

			GroupSize = json.ToInt("groupsize");
			Division = json.ToString("division");
			InstaPromoteDivChange = json.ToBool("promotediv");
			CombinedId = json.ToInt("combinedid");
		}
		public string LocaleName
		{
			get
			{
				switch (UserPreferences.Language)
				{
					case "tr":
						return NameTR;
					case "de":
						return NameDE;
					case "en":
					default:
						return NameEN;
				}
			}
		}
	}
}
