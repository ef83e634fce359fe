/*
 * Player row for the table invite list, filled by Decode from a dictionary. Absent keys keep their
 * earlier values, and input that is not a dictionary is ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velleza;
using Calrario.Net;

namespace Calrario.Model
{
	public class TableInviteModel
	{
        public long PlayerId { get; set; }
		public string ?Nick { get; set; }
        public long AvatarId { get; set; }
		public long FacebookId { get; set; }
		public long Money { get; set; }
		public int Level { get; set; }
		public string ?Country { get; set; }
		/// <summary>
		/// True for ten seconds after LastInviteTime: the elapsed timer value divided by 1000 and
		/// truncated must be below 10, so an elapsed 9999 counts as invited and 10000 does not.
		/// </summary>
		public bool IsInvited { get => ((Platform.GetActualTimer() - LastInviteTime) / 1000 < 10); }
		public bool IsFriend { get; set; }
		public bool IsGinner { get; set; }
		public long LastInviteTime { get; set; }

		public void Decode(object source)
		{
			IDictionary? d = source as IDictionary;
			if (d != null)
			{
				if (d.Contains("id")) PlayerId = d.ToLong("id")!;
				if (d.Contains("name")) Nick = d.ToString("name")!;
				if (d.Contains("avatar")) AvatarId = d.ToLong("avatar")!;
				if (d.Contains("faceId")) FacebookId = d.ToLong("faceId")!;
				if (d.Contains("money")) Money = d.ToLong("money")!;
				if (d.Contains("isGinner")) IsGinner = d.ToBool("isGinner")!;
				if (d.Contains("level")) Level = d.ToInt("level");
				if (d.Contains("country")) Country = d.ToString("country")!;
			}
		}
	}
}
