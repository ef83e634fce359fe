using System.Collections.Generic;
using Calrario.Model;
using Velleza;

namespace Calrario.Module
{
	/// <summary>
	/// A player's profile. Achs lists every achievement, for naming the ones a player earns.
	/// </summary>
	public class ProfileModule : Group2D
	{
		public static List<AchievementListModel> Achs = new List<AchievementListModel>();
	}
}
