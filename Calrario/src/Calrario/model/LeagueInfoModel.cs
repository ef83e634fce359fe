/*
 * League catalogue, read elsewhere at index LeagueId - 1. Setting null is ignored, and any other
 * list is copied.
 */
using System.Collections.Generic;
using Velleza;
namespace Calrario.Model
{
	public class LeagueInfoModel : JsonModel
	{
		static List<InfoModel> leagueInfo = new List<InfoModel>();
		public static List<InfoModel> LeagueInfo
		{
			get
			{
				return leagueInfo;
			}
			set
			{
				if (value is null)
				{
					return;
				}
				List<InfoModel> newLeagueInfo = new List<InfoModel>();

				foreach (var item in value)
				{
					newLeagueInfo.Add(item);
				}

				leagueInfo = newLeagueInfo;


			}
		}
	}
}
