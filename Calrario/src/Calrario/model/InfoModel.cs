/*
 * One league catalogue entry read from JSON, holding its names in three languages, its division
 * list and its duration. LocaleName picks the name for UserPreferences.Language and falls back to
 * English for any language other than Turkish or German.
 */
using System.Collections.Generic;
using Velleza;

namespace Calrario.Model
{
	public class InfoModel : JsonModel
	{
		public int LeagueId { get; set; }
		public string NameTR { get; set; }
		public string NameEN { get; set; }
		public string NameDE { get; set; }
		public List<object> Divisions { get; set; }
		/// <summary>
		/// Raw value from the payload; MyLeagueInfoModel.Duration divides it by 1000.
		/// </summary>
		public long Duration { get; set; }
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
		public override void Deserialize(object json)
		{
			if (json is null)
			{
				return;
			}
			base.Deserialize(json);
			NameTR = json.ToString("desc");
			NameEN = json.ToString("desc_en");
			NameDE = json.ToString("desc_de");
			LeagueId = json.ToInt("id");
			Divisions = ((Dynamic)json).ToList<object>("divlist");
			Duration = json.ToLong("duration");
		}
	}

}
